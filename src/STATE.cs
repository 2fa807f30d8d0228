/// <summary>
/// LevelPlayer.gameState values the attract mode sets. They are LevelPlayer's own states: the demo
/// plays as AttractMode (Update leaves it alone and nothing is saved) and stops as Off.
/// </summary>
public class STATE {
	public const int STATE_PLAY = LevelPlayer.AttractMode;
	public const int STATE_NONE = LevelPlayer.Off;
}
