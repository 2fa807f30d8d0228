/*
 * Plays the game's sound effects and music through the AudioSource components on the same object.
 * Start loads every clip into index-addressed arrays, assigns a musical key to each track and a
 * semitone offset to each effect, and reads the saved on/off switches. The effect methods take the
 * first free effect channel and set its pitch from those keys, so effects can follow the key of
 * the track that is playing. The enable and disable methods change the switches, save them, and
 * start or stop the music.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {
	/// <summary>
	/// Effect indices into soundEffects and sfxKeys. UnlockGenius and ReachGrade share slot 26, so
	/// both play the clip loaded for UnlockGenius.
	/// </summary>
	public const int ButtonPress = 0;
	public const int ButtonCancel = 1;
	public const int OperatorSelect = 2;
	public const int Swipe = 3;
	public const int CombineNumbers = 4;
	public const int CascadeHit = 5;
	public const int RemoveBlock = 6;
	public const int CollectRibbon = 7;
	public const int InvalidNumbers = 8;
	public const int CaptureNumber = 9;
	public const int LoseNumber = 10;
	public const int CascadeNumber = 11;
	public const int ScoreBig = 12;
	public const int LowSwipes = 13;
	public const int LevelWonA = 14;
	public const int LevelWonB = 15;
	public const int SpareSwipe = 16;
	public const int GridPop = 17;
	public const int GetGrade = 18;
	public const int Explode = 19;
	public const int LevelLost = 20;
	public const int FinishLevel = 21;
	public const int NewLevel = 22;
	public const int NewStatus = 23;
	public const int SectionComplete = 24;
	public const int ReachChallenge = 25;
	public const int ReachGrade = 26;
	public const int UnReachChallenge = 27;
	public const int ReachGenius = 28;
	public const int UnlockGenius = 26;
	public const int Stamp = 29;
	public const int Nuke = 30;
	public const int Shuffle = 31;
	public const int Snipe = 32;
	public const int CoinReward = 33;
	private const int NumSoundEffects = 34;
	/// <summary>
	/// Enum members equal the int constants, so casting one to int gives an index that PlayEffect
	/// accepts.
	/// </summary>
	public enum SoundEffects { Tap = ButtonPress }
	public enum SoundFx { BoosterPress = OperatorSelect, ShuffleOp = Shuffle, GenPowerUp = Snipe, PowerOpSpin = CascadeHit, NukeClear = Nuke, Pop = GridPop }

	/// <summary>
	/// Track indices into musicTracks and trackKeys. Slots 5 to 9 have no names and are reached
	/// through the NormalLevel shuffle in PlayTrack.
	/// </summary>
	public const int TitleTrack = 0;
	public const int GeniusLevel = 1;
	public const int SpeedLevel = 2;
	public const int GameOver = 3;
	public const int NormalLevel = 4;
	private const int NumMusicTracks = 10;

	/// <summary>
	/// Values for the param argument of PlayEffect(int, int, float). Only PitchSet and VolSet have
	/// a branch there.
	/// </summary>
	public const int PitchSet = 1;
	public const int VolSet = 2;
	public const int LoopSet = 3;

	private AudioSource[] speaker;

	private int numChannels;
	private int musicChannel;
	private int testChannel;

	private AudioClip[] soundEffects;
	private AudioClip[] musicTracks;

	private int[] trackKeys;
	private int[] sfxKeys;
	int trackPlaying;

	bool sfxOn;
	bool musicOn;

	/// <summary>
	/// Each row is a key given as seven semitone offsets, one for each scale degree. trackKeys
	/// picks the row.
	/// </summary>
	int[,] scales;

	public bool debugPlayMusic;
	public int debugMusicTrack;

	public bool debugPlaySfx;
	public int debugSfx;
	public int debugPitch;

	public bool debugKillMusic;

	// Use this for initialization
	void Start () {
		speaker = GetComponents<AudioSource>();

		// The second-to-last AudioSource is kept for music (the last one is not used), and the
		// test channel is the highest effect channel. So effects can also land on the test
		// channel. At least three AudioSource components are needed, or testChannel becomes -1.
		numChannels = speaker.Length - 2;
		musicChannel = numChannels;
		testChannel = numChannels-1;

		speaker[musicChannel].loop = true;
		speaker[musicChannel].volume = 0.5f;

		soundEffects = new AudioClip[NumSoundEffects];
		soundEffects[ButtonPress] = (AudioClip)Resources.Load("SFX/Cool Interface Sound", typeof(AudioClip));
		soundEffects[ButtonCancel] = (AudioClip)Resources.Load("SFX/Cool Sticky UI Button", typeof(AudioClip));
		soundEffects[OperatorSelect] = (AudioClip)Resources.Load("SFX/Bamboo Button", typeof(AudioClip));
		soundEffects[Swipe] = (AudioClip)Resources.Load("SFX/etc_woosh_mid", typeof(AudioClip));
		soundEffects[CombineNumbers] = (AudioClip)Resources.Load("SFX/music_harp_duo_hi 1", typeof(AudioClip));
		soundEffects[CascadeHit] = (AudioClip)Resources.Load("SFX/click_10", typeof(AudioClip));
		soundEffects[CaptureNumber] = (AudioClip)Resources.Load("SFX/music_harp_chord_nice 1", typeof(AudioClip));
		soundEffects[ScoreBig] = (AudioClip)Resources.Load("SFX/music_harp_gliss_up 1", typeof(AudioClip));	
		soundEffects[LowSwipes] = (AudioClip)Resources.Load ("SFX/Game Warning Musical Effect", typeof(AudioClip));

		soundEffects[RemoveBlock] = (AudioClip)Resources.Load("SFX/etc_trash_paper_short", typeof(AudioClip));
		soundEffects[CollectRibbon] = (AudioClip)Resources.Load("SFX/chime_pretty", typeof(AudioClip));
		soundEffects[LevelWonA] = (AudioClip)Resources.Load("SFX/pad_confirm", typeof(AudioClip));
		soundEffects[SpareSwipe] = (AudioClip)Resources.Load("SFX/music_piano_prompt 1", typeof(AudioClip));
		soundEffects[GridPop] = (AudioClip)Resources.Load("SFX/pop_waterdrip_hi", typeof(AudioClip));
		soundEffects[GetGrade] = (AudioClip)Resources.Load("SFX/music_harp_duo_mid 1", typeof(AudioClip));
		// The test channel keeps this clip, so PlayTestEffect plays it at whatever pitch the last
		// effect left on that channel.
		speaker[testChannel].clip = soundEffects[GetGrade];
		soundEffects[Explode] = (AudioClip)Resources.Load("SFX/music_glass_lo_yes", typeof(AudioClip));	
		soundEffects[LevelLost] = (AudioClip)Resources.Load("SFX/Bouncy Trance Alert", typeof(AudioClip));	
		// FinishLevel and ScoreBig share one clip, and so do GameOver and TitleTrack.
		soundEffects[FinishLevel] = soundEffects[ScoreBig];	
		soundEffects[NewLevel] = (AudioClip)Resources.Load("SFX/music_vibelong_chord_nice", typeof(AudioClip));	
		soundEffects[NewStatus] = (AudioClip)Resources.Load("SFX/pad_hi_success", typeof(AudioClip));	
		soundEffects[SectionComplete] = (AudioClip)Resources.Load("SFX/pad_up", typeof(AudioClip));	
		soundEffects[ReachChallenge] = (AudioClip)Resources.Load("SFX/music_pipe_chord_nice", typeof(AudioClip));	
		soundEffects[UnReachChallenge] = (AudioClip)Resources.Load("SFX/music_glass_lo_warn", typeof(AudioClip));	
		soundEffects[ReachGenius] = (AudioClip)Resources.Load("SFX/music_glass_new", typeof(AudioClip));	
		soundEffects[UnlockGenius] = (AudioClip)Resources.Load("SFX/music_glass_okay", typeof(AudioClip));	
		soundEffects[Stamp] = (AudioClip)Resources.Load("SFX/pop_zap_bass", typeof(AudioClip));	
		soundEffects[Nuke] = (AudioClip)Resources.Load("SFX/music_pizz_note", typeof(AudioClip));	
		soundEffects[Shuffle] = (AudioClip)Resources.Load("SFX/pad_hi_reveal", typeof(AudioClip));	
		soundEffects[Snipe] = (AudioClip)Resources.Load("SFX/pad_pwoomp_up", typeof(AudioClip));	
		soundEffects[CoinReward] = (AudioClip)Resources.Load("SFX/pad_glow_coin", typeof(AudioClip));	

		musicTracks = new AudioClip[NumMusicTracks];
		musicTracks[TitleTrack] = (AudioClip)Resources.Load("SFX/Relaxing+Ambient+Scene", typeof(AudioClip));
		musicTracks[GeniusLevel] = (AudioClip)Resources.Load("SFX/Magical+Moment+Loop", typeof(AudioClip));
		musicTracks[SpeedLevel] = (AudioClip)Resources.Load("SFX/Wacky Ways", typeof(AudioClip));
		musicTracks[GameOver] = musicTracks[TitleTrack];
		musicTracks[NormalLevel] = (AudioClip)Resources.Load("SFX/Piano+at+Night", typeof(AudioClip));
		musicTracks[5] = (AudioClip)Resources.Load("SFX/Fairy+Toes+", typeof(AudioClip));
		musicTracks[6] = (AudioClip)Resources.Load("SFX/Wonderful+Tale", typeof(AudioClip));
		musicTracks[7] = (AudioClip)Resources.Load("SFX/Mysterious+Story", typeof(AudioClip));
		musicTracks[8] = (AudioClip)Resources.Load("SFX/Living In Hope", typeof(AudioClip));
		musicTracks[9] = (AudioClip)Resources.Load("SFX/Magical Garden", typeof(AudioClip));

		// GameOver is left unset and keeps key row 0. The other rows are set explicitly.
		trackKeys = new int[NumMusicTracks];
		trackKeys[TitleTrack] = 0;
		trackKeys[GeniusLevel] = 3;
		trackKeys[SpeedLevel] = 4;
		trackKeys[NormalLevel] = 0;
		trackKeys[5] = 1;
		trackKeys[6] = 0;
		trackKeys[7] = 2;
		trackKeys[8] = 0;
		trackKeys[9] = 4;

		// Offsets in semitones. Effects not listed, and every effect from Explode up, default to
		// 0.
		sfxKeys = new int[NumSoundEffects];
		sfxKeys[ButtonPress] = 0;
		sfxKeys[ButtonCancel] = 0;
		sfxKeys[OperatorSelect] = 0;
		sfxKeys[Swipe] = 0;
		sfxKeys[CombineNumbers] = 0;
		sfxKeys[CascadeHit] = -3;

		sfxKeys[RemoveBlock] = 0;
		sfxKeys[CollectRibbon] = 0;
		sfxKeys[InvalidNumbers] = 0;
		sfxKeys[CaptureNumber] = 0;
		sfxKeys[LoseNumber] = 0;
		sfxKeys[CascadeNumber] = 0;
		sfxKeys[ScoreBig] = 1;
		sfxKeys[LevelWonA] = 0;
		sfxKeys[LevelWonB] = 1;
		sfxKeys[SpareSwipe] = 0;
		sfxKeys[GridPop] = 0;
		sfxKeys[GetGrade] = -2;
		sfxKeys[LevelLost] = 0;


		// Both switches default to on when nothing has been saved.
		sfxOn = PlayerPrefsX.GetBool("sfxOn", true);
		musicOn = PlayerPrefsX.GetBool("musicOn",true);

		debugPlayMusic = debugPlaySfx = debugKillMusic = false;

		debugPitch = 0;

		scales = new int[5,7];
		scales[0,0] = 0;
		scales[0,1] = 2;
		scales[0,2] = 4;
		scales[0,3] = 6;
		scales[0,4] = 7;
		scales[0,5] = 9;
		scales[0,6] = 11;
		scales[1,0] = 0;
		scales[1,1] = 2;
		scales[1,2] = 3;
		scales[1,3] = 5;
		scales[1,4] = 7;
		scales[1,5] = 9;
		scales[1,6] = 10;
		scales[2,0] = 0;
		scales[2,1] = 2;
		scales[2,2] = 3;
		scales[2,3] = 5;
		scales[2,4] = 7;
		scales[2,5] = 8;
		scales[2,6] = 9;
		scales[3,0] = 0;
		scales[3,1] = 1;
		scales[3,2] = 2;
		scales[3,3] = 5;
		scales[3,4] = 7;
		scales[3,5] = 8;
		scales[3,6] = 9;
		scales[4,0] = 1;
		scales[4,1] = 2;
		scales[4,2] = 3;
		scales[4,3] = 5;
		scales[4,4] = 6;
		scales[4,5] = 8;
		scales[4,6] = 11;

		// -1 means no track. GetPitchForCurrentKey then uses the key of track 0.
		trackPlaying = -1;
	}

	public void PlayTestEffect()
	{
		speaker[testChannel].Play();
	}
		

	/// <summary>
	/// Does nothing while music is off, and in that case trackPlaying is not updated either.
	/// </summary>
	public void PlayTrack(int track)
	{
		if (musicOn) {
			if (track == NormalLevel) {
				// Random.Range with ints excludes the upper bound, so this picks one of tracks 4
				// through 8. Track 9 plays only when it is requested directly.
				track = NormalLevel+Random.Range (0, 5);
			}
			speaker [musicChannel].clip = musicTracks [track];
			trackPlaying = track;
			speaker [musicChannel].Play ();
		}
	}

	/// <summary>
	/// trackPlaying is reset even when music is off, so pitched effects fall back to track 0's key.
	/// </summary>
	public void KillCurrentTrack()
	{
		if (musicOn) {
			speaker [musicChannel].Stop (); 
		}
		trackPlaying = -1;

	}

	/// <summary>
	/// Scans effect channels 0 to numChannels-1, which includes the test channel, and uses the
	/// first one that is idle. If none is idle, the effect is dropped and logged.
	/// </summary>
	public void PlayEffect(int sfx)
	{
		if (sfxOn) {
			int i;
			for (i = 0; i < numChannels; ++i) {
				if (!speaker [i].isPlaying) {
					if (speaker [musicChannel].isPlaying) {
						// 1.05946 is the equal-tempered semitone ratio, so the exponent counts
						// semitones. For example, GetGrade with no music gives 1.05946^-2, about
						// 0.891. While music plays, the key's first-degree offset is added, which
						// is 0 for rows 0 to 3 and 1 for row 4. Volume is not reset here, so a
						// channel keeps any volume set by the param overload.
						speaker [i].pitch = Mathf.Pow (1.05946f, scales [trackKeys [trackPlaying], 0] + sfxKeys [sfx]);
					} else {
						speaker [i].pitch = Mathf.Pow (1.05946f, sfxKeys [sfx]);
					}
					speaker [i].PlayOneShot (soundEffects [sfx]);
		
					break;
				}
			}
			if (i == numChannels) {
				Debug.Log ("No Channel Free");
			}
		}
	}

	public void PlayEffect(int sfx, int param, float value)
	{
		if (sfxOn) {
			int i;
			for (i = 0; i < numChannels; ++i) {
				if (!speaker [i].isPlaying) {
					// Channels are reused, so pitch and volume are reset first. Otherwise the
					// settings from the previous effect would carry over.
					speaker [i].pitch = 1;
					speaker [i].volume = 1;
					if (param == PitchSet) {
						// A value of zero or less picks a random pitch between 0.8 and 1.2 instead
						// of the given value.
						if (value > 0)
							speaker [i].pitch = value;
						else
							speaker [i].pitch = Random.Range (0.8f, 1.2f);
					}
					if (param == VolSet) {
						// A value of zero or less picks a random volume between 0.75 and 1.
						if (value > 0)
							speaker [i].volume = value;
						else
							speaker [i].volume = Random.Range (0.75f, 1f);
					}
					speaker [i].PlayOneShot (soundEffects [sfx]);
					break;
				}
			}
			if (i == numChannels) {
				Debug.Log ("No Channel Free");
			}
		}
	}

	/// <summary>
	/// Plays an effect tuned to a scale degree of the current key. Positive and negative note
	/// numbers are mapped by GetPitchForCurrentKey.
	/// </summary>
	public void PlayEffect(int sfx, int note)
	{
		if (sfxOn) {
			int i;
			for (i = 0; i < numChannels; ++i) {
				if (!speaker [i].isPlaying) {
					
					speaker [i].pitch = GetPitchForCurrentKey(note,sfx);
					speaker [i].PlayOneShot (soundEffects [sfx]);
					break;
				}
			}
			if (i == numChannels) {
				Debug.Log ("No Channel Free");
			}
		}
	}

	/// <summary>
	/// For note &gt;= 0, the degree is note % 7 and the octave is note / 7. For example, note 9 in
	/// key row 0 gives scales[0,2] = 4 plus 12, which is 16 semitones minus the effect's offset, a
	/// pitch of about 2.52. Negative notes count downward and add the offset instead of subtracting
	/// it.
	/// </summary>
	float GetPitchForCurrentKey(int note,int sfx)
	{
		if (note >= 0) {
			int octave = (note - (note % 7)) / 7;
			if (trackPlaying > -1) {
				return Mathf.Pow (1.05946f, scales [trackKeys [trackPlaying], note % 7] + octave * 12 - sfxKeys[sfx]);
			} else {
				return Mathf.Pow (1.05946f, scales [trackKeys [0], note % 7] + octave * 12 - sfxKeys[sfx]);
			}
		} else {
			// Here note -1 becomes 1, the octave is 1, and the index is 5. In row 0 that gives 9 -
			// 12 = -3 semitones. Note -7 uses index 6 with octave 2, giving 11 - 24 = -13.
			note *= -1;
			int octave = (note - (note % 7)) / 7 + 1;
			if (trackPlaying > -1) {
				return Mathf.Pow (1.05946f, scales [trackKeys [trackPlaying], 6-note % 7] - octave * 12 + sfxKeys[sfx]);
			} else {
				return Mathf.Pow (1.05946f, scales [trackKeys [0],6- note % 7] - octave * 12 + sfxKeys[sfx]);
			}
		}

	}

	/// <summary>
	/// The setting is saved at once, so it persists into the next Start.
	/// </summary>
	public void DisbableEffects()
	{
		sfxOn = false;
		PlayerPrefsX.SetBool ("sfxOn", sfxOn);
	}

	public void DisbableMusic()
	{
		// Must run while musicOn is still true, because KillCurrentTrack only stops the source
		// when music is on.
		KillCurrentTrack ();
		musicOn = false;
		PlayerPrefsX.SetBool ("musicOn", musicOn);
	}

	public void EnbableEffects()
	{
		sfxOn = true;
		PlayerPrefsX.SetBool ("sfxOn", sfxOn);
	}

	public void EnbableMusic()
	{
		// Set before PlayTrack, which does nothing while musicOn is false. Turning music on always
		// restarts the title track.
		musicOn = true;
		PlayTrack (TitleTrack);
		PlayerPrefsX.SetBool ("musicOn", musicOn);
	}

	/// <summary>
	/// Reports the current switch as set by Start or by the enable and disable methods.
	/// </summary>
	public bool SFXOn()
	{
		return sfxOn;
	}

	public bool MusicOn()
	{
		return musicOn;
	}

}
