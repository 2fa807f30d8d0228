using System.Linq;
using UnityEngine;
using Xunit;

// Helpers: picking them in the toolbox before a level (the challenge box's change-helpers button),
// the info box, buying them with coins, using each one in a level, and unlocking them.
public class HelperTests {

	const int Swap = PowerOpManager.Swap, Shuffle = PowerOpManager.Shuffle, Nuke = PowerOpManager.Nuke,
		Spin = PowerOpManager.Spin, Snipe = PowerOpManager.Snipe, HiScore = PowerOpManager.Multiplier, Plus1 = PowerOpManager.Plus1;

	static PowerOpManager pOM { get { return Object.FindObjectOfType<PowerOpManager>(); } }
	static LevelManager lM { get { return Object.FindObjectOfType<LevelManager>(); } }
	static LevelPlayer lP { get { return Object.FindObjectOfType<LevelPlayer>(); } }
	static LevelDisplayer lD { get { return Object.FindObjectOfType<LevelDisplayer>(); } }
	static PlayerStats pS { get { return Object.FindObjectOfType<PlayerStats>(); } }

	// Progress of a player at levelReached who has seen every tutorial: the helpers whose unlock
	// level is behind them are unlocked (Swap 6, Shuffle 11, Nuke 17, Spin 22, Snipe 27, HI-SCORE 36, Plus1 8).
	static void Progress(int levelReached){
		int[] unlocks = { 6, 11, 17, 22, 27, 36, 8 };
		PlayerPrefsX.SetBoolArray("powerOpLocked", unlocks.Select(l => l >= levelReached).ToArray());
		PlayerPrefsX.SetBoolArray("tutorialDone", Enumerable.Repeat(true, 50).ToArray());
	}

	// From the wall: opens the level's challenge box and its toolbox.
	static void OpenToolBox(int level){
		Play.Do("tap WallLevel1(Clone)#" + level);
		Play.Until(() => Play.Shows("LEVEL " + level), 5f);
		Play.Do("tap ShowChallengeBox(Clone)/ButtonChange");
		Play.Until(() => pOM.choosePowerOpVisible && Play.Shows("Choose 2 Helpers"), 5f);
	}

	// Picks helper h for level 39 (the player has reached 40), plays it and taps the helper's button.
	static void PickAndTap(int h, System.Action more = null){
		Play.ToWall(40, () => { Progress(40); if (more != null) more(); });
		OpenToolBox(39);
		Play.Do("tap ToolBox(Clone)/PowerOp" + h);
		Engine.Run(0.5f);
		Play.Do("tap ToolBox(Clone)/ButtonDone");
		Engine.Run(1f);								// the toolbox slides out, the challenge box takes taps again
		Play.Do("tap ShowChallengeBox(Clone)/Bottom/ButtonPlay");
		Play.Until(() => lP.gameState == LevelPlayer.Running, 10f);
		Engine.Run(1f);
		int slot = Enumerable.Range(0, lM.numPowerOps).Single(i => lM.powerOpInfo[i, 0] == h);
		Device.Tap(Device.ScreenPoint(lD.powerOpDisplayObjects[slot]));
	}

	// None owned yet: the first purchase box tops the coins up to 5000 before it opens.
	static void TopUp(){
		Play.Answer("GETTING HELPERS");
		Play.Until(() => Play.Shows("5,000 COINS"), 5f);
		Play.Do("tap RewardDevice(Clone)");
		Play.Until(() => pOM.purchaseToolVisible, 5f);
	}

	static void BuyOne(){
		TopUp();
		Play.Do("tap ToolPurchase(Clone)/Buy1");
	}

	static void Tap(int x, int y){
		Device.Tap(Device.ScreenPoint(lD.squareDisplayObject[x, y]));
	}

	static bool Capturable(int x, int y){
		return lM.levelTarget[x, y, 0] != -1 || lM.levelTarget[x, y, 1] != -1 || lM.levelTarget[x, y, 2] != -1;
	}

	static bool OnTarget(int x, int y){
		return Play.Hits(lM, x, y, lM.GetValue(x, y));
	}

	static (int x, int y) First(System.Func<int, int, bool> fits){
		for (int y = 0; y < lM.levelHeight; y++)
			for (int x = 0; x < lM.levelWidth; x++)
				if (Play.Free(lM, x, y) && fits(x, y)) return (x, y);
		throw new Xunit.Sdk.XunitException("no such square");
	}

	static int Multipliers(){
		int n = 0;
		for (int x = 0; x < lM.levelWidth; x++)
			for (int y = 0; y < lM.levelHeight; y++)
				if (lM.levelMap[x, y] >= 0 && lM.GetMultiplier(x, y) > 1) n++;
		return n;
	}

	static int[,] Values(){
		int[,] v = new int[lM.levelWidth, lM.levelHeight];
		for (int x = 0; x < lM.levelWidth; x++)
			for (int y = 0; y < lM.levelHeight; y++)
				v[x, y] = lM.GetValue(x, y);
		return v;
	}

	[Fact]
	public void APickedHelperIsTakenIntoTheLevelBoughtAndUsed(){
		PickAndTap(Shuffle);
		Assert.Equal(new[] { Shuffle, Plus1 }, new[] { lM.powerOpInfo[0, 0], lM.powerOpInfo[1, 0] });
		BuyOne();
		Play.Until(() => Play.Shows("Tap any square\\nfor all new numbers"), 5f);
		Assert.Equal(3500, pS.coins);

		(int x, int y) = First((a, b) => true);
		Tap(x, y);
		Play.Until(() => pOM.status == PowerOpManager.Off, 10f);
		Assert.Equal(0, pOM.powerOpOwned[Shuffle]);
		Assert.Equal(0, lM.powerOpInfo[0, 1]);
		Assert.True(lP.usedPowerOp);
	}

	[Fact]
	public void AHelperCostingMoreThanTheCoinsOpensTheCoinBoxAndIsNotBought(){
		PickAndTap(Nuke);
		TopUp();

		Play.Do("tap ToolPurchase(Clone)/Buy7");					// 9,500 coins
		Play.Until(() => Play.Shows("500,000\\n<size=40>coins"), 5f);
		Play.Do("tap CoinBox(Clone)/ButtonClose");
		Engine.Run(1f);
		Assert.Equal(5000, pS.coins);
		Assert.Equal(0, pOM.powerOpOwned[Nuke]);
		Assert.Equal(LevelPlayer.Running, lP.gameState);			// no redo offer or pause came up

		Play.Do("tap ToolPurchase(Clone)/ButtonClose");
		Play.Until(() => !pOM.purchaseToolVisible, 5f);
		Assert.Equal(PowerOpManager.Off, pOM.status);
		Assert.Equal(0, lM.powerOpInfo[0, 1]);
	}

	[Fact]
	public void ACoinPackPaidForInTheCoinBoxLetsTheHelperBeBought(){
		PickAndTap(Nuke);
		TopUp();
		Play.Do("tap ToolPurchase(Clone)/Buy7");
		Play.Until(() => Play.Shows("500,000\\n<size=40>coins"), 5f);
		UnityEngine.Purchasing.UnityPurchasing.testPays = true;

		Play.Do("tap CoinBox(Clone)/CoinTier0/ButtonWide");			// 5,000 coins
		Play.Answer("PURCHASE MADE");
		Play.Until(() => Play.Shows("5,000 COINS"), 5f);
		Play.Do("tap RewardDevice(Clone)");
		Play.Until(() => !Play.Shows("500,000"), 5f);				// the coin box goes, the purchase box stays
		Assert.True(Play.Shows("10,000") && pOM.purchaseToolVisible);

		Play.Do("tap ToolPurchase(Clone)/Buy7");
		Play.Until(() => Play.Shows("Choose which number\\nto change"), 5f);
		Assert.Equal(500, pS.coins);
		Assert.Equal(7, pOM.powerOpOwned[Nuke]);
		Assert.Equal(7, lM.powerOpInfo[0, 1]);
	}

	[Fact]
	public void HelperPricesComeFromTheCloud(){
		string prices = string.Join(", ", Enumerable.Range(0, 21).Select(i => "\"Tier" + i / 7 + "-" + i % 7 + "\": " + (100 + i)));
		PickAndTap(Shuffle, () => FirebaseCSharp.Firebase.Seed("{\"Economy\": {\"HelperCost\": {\"Version\": 2, " + prices + "}}}"));
		TopUp();
		Play.Until(() => Play.Shows("108"), 5f);						// three for Shuffle
		Play.Do("tap ToolPurchase(Clone)/Buy3");
		Play.Until(() => Play.Shows("Tap any square\\nfor all new numbers"), 5f);
		Assert.Equal(5000 - 108, pS.coins);					// Shuffle, tier 1: three of them
		Assert.Equal(3, pOM.powerOpOwned[Shuffle]);
		Assert.Equal(2, PlayerPrefs.GetInt("helperVersion"));
	}

	// The level whose win unlocks each helper (winning level 6 and the SWAP that follows: TutorialTests);
	// once unlocked, winning it again unlocks nothing.
	[Theory]
	[InlineData(6, Swap)]
	[InlineData(8, Plus1)]
	[InlineData(11, Shuffle)]
	[InlineData(17, Nuke)]
	[InlineData(22, Spin)]
	[InlineData(27, Snipe)]
	[InlineData(36, HiScore)]
	[InlineData(7, PowerOpManager.None)]
	public void EachHelperUnlocksAtItsLevel(int level, int h){
		Play.Start(() => Play.Reached(level));
		Engine.Frame();
		Assert.Equal(h, pOM.PowerOpToUnlock(level));
		for (int n = 0; n < PowerOpManager.NumPowerOps; n++) pOM.powerOpLocked[n] = false;
		Assert.Equal(PowerOpManager.None, pOM.PowerOpToUnlock(level));
	}

	[Fact]
	public void TheInfoBoxTellsLockedHelpersTheirUnlockLevel(){
		Play.ToWall(12, () => Progress(12));
		OpenToolBox(12);
		Play.Do("tap ToolBox(Clone)/ButtonInfo");
		Play.Until(() => Play.Shows("Unlocks at level 36"), 5f);
		Engine.Run(0.5f);							// the box slides in before it takes taps

		foreach (int l in new[] { 17, 22, 27, 36 }) Assert.True(Play.Shows("Unlocks at level " + l));
		Assert.False(Play.Shows("Unlocks at level 8"));
		Assert.True(Play.Shows("<size=120>PLUS 1</size>\\nAdds 1 to any number"));
		Play.Do("tap ToolInfo(Clone)/ButtonClose");
		Engine.Run(1f);
		Assert.False(Play.Shows("Unlocks at level"));
		Assert.True(pOM.choosePowerOpVisible);
	}

	[Fact]
	public void TheExtraSlotIsOfferedUnpaidThenBoughtForThreeHelpers(){
		Play.ToWall(12, () => Progress(12));
		OpenToolBox(12);
		Play.Do("tap ToolBox(Clone)/ExtraTool");
		Play.Answer("EXTRA SLOT!");
		Play.Answer("PURCHASE FAILED");
		Play.Answer("Extra slot\\nis not available");
		Engine.Run(0.5f);
		Assert.False(pOM.thirdSlotBought);

		UnityEngine.Purchasing.UnityPurchasing.testPays = true;
		Play.Do("tap ToolBox(Clone)/ExtraTool");
		Play.Answer("EXTRA SLOT!");
		Play.Answer("CONGRATULATIONS");
		Play.Until(() => Play.Shows("Choose 3 Helpers"), 5f);
		Assert.True(pOM.thirdSlotBought);
	}

	[Fact]
	public void CancellingTheHelperInstructionUsesNothing(){
		PickAndTap(Snipe);
		BuyOne();
		Play.Until(() => Play.Shows("Tap a square to\\nremove its number"), 5f);
		int[,] before = Values();

		Play.Do("tap HelperInstruction(Clone)");
		Play.Until(() => pOM.status == PowerOpManager.Off, 5f);
		Engine.Run(1f);
		Assert.Equal(1, pOM.powerOpOwned[Snipe]);
		Assert.Equal(1, lM.powerOpInfo[0, 1]);
		Assert.Equal(before, Values());
	}

	// Spin lights only the squares it can capture; a square in no row or column of a number to
	// make has no target to land on, so it is not taken (it used to spin for ever).
	[Fact]
	public void SpinTakesOnlyASquareItCanCapture(){
		PickAndTap(Spin);
		BuyOne();
		Play.Until(() => pOM.status == PowerOpManager.WaitingForChosenSquare, 5f);

		(int x, int y) = First((a, b) => !Capturable(a, b));
		Tap(x, y);
		Engine.Run(0.5f);
		Assert.Equal(PowerOpManager.WaitingForChosenSquare, pOM.status);

		(x, y) = First((a, b) => Capturable(a, b));
		Tap(x, y);
		Play.Until(() => pOM.status == PowerOpManager.Off, 10f);
		Assert.Equal(0, pOM.powerOpOwned[Spin]);
	}

	// What each helper does to the board, on level 39 (numbers 1 to 9, one number to make).
	[Theory]
	[InlineData(Swap)]
	[InlineData(Shuffle)]
	[InlineData(Nuke)]
	[InlineData(Spin)]
	[InlineData(Snipe)]
	[InlineData(HiScore)]
	[InlineData(Plus1)]
	public void EachHelperChangesTheBoardByItsRule(int h){
		PickAndTap(h);
		BuyOne();
		Play.Until(() => pOM.status == PowerOpManager.WaitingForChosenSquare || pOM.status == PowerOpManager.WaitingToSwap, 5f);
		int[,] before = Values();
		int multipliers = Multipliers();
		bool[,] done = (bool[,])lM.levelDone.Clone();
		(int x, int y) = First((a, b) => h == Spin ? Capturable(a, b)
			: h == Snipe ? Play.Free(lM, a, b - 1)
			: h == Swap ? Play.Free(lM, a + 1, b) && lM.GetValue(a, b) != lM.GetValue(a + 1, b)
			: true);

		if (h == Swap) Play.Swipe(x, y, x + 1, y);
		else Tap(x, y);
		Play.Until(() => pOM.status == PowerOpManager.Off && !lP.amCascading, 15f);
		Engine.Run(1f);
		int[,] after = Values();

		switch (h) {
		case Swap:					// the two numbers change places
			Assert.Equal((before[x + 1, y], before[x, y]), (after[x, y], after[x + 1, y]));
			break;
		case Shuffle:				// every uncaptured number is new, and none lands on its own target
		case Nuke:					// every uncaptured number equal to the chosen one is new; the rest stay
			for (int a = 0; a < lM.levelWidth; a++) {
				for (int b = 0; b < lM.levelHeight; b++) {
					if (lM.levelMap[a, b] < 0 || done[a, b]) continue;
					bool hit = h == Shuffle || before[a, b] == before[x, y];
					Assert.Equal(hit, after[a, b] != before[a, b]);
					if (hit) Assert.False(OnTarget(a, b));
				}
			}
			break;
		case Spin:					// a capture on one of its targets, or a new number that is none of them
			Assert.True(lM.levelDone[x, y] ? OnTarget(x, y) : after[x, y] != before[x, y] && !OnTarget(x, y));
			break;
		case Snipe:					// the number goes and the one above falls into its place
			Assert.Equal(before[x, y - 1], after[x, y]);
			break;
		case HiScore:				// two squares get a x2 multiplier
			Assert.Equal(multipliers + 2, Multipliers());
			break;
		case Plus1:					// one is added to the chosen number
			Assert.Equal(before[x, y] + 1, after[x, y]);
			break;
		}
		Assert.Equal(0, pOM.powerOpOwned[h]);
		Assert.Empty(Engine.exceptions);
	}
}
