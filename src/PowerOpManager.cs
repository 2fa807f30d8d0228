/*
 * Manages the game's seven helper power-ops: which ones are unlocked, owned and chosen for a
 * level, the menus for choosing, buying and reading about them, and the board animations that
 * apply each one. Unlock flags, owned counts, chosen flags and the third-slot flag live in
 * PlayerPrefsX arrays indexed by the power-op constants, and each change is written straight back.
 * In play, a Do* coroutine sets status to WaitingForChosenSquare or WaitingToSwap. It then polls
 * chosenX/chosenY, which input code elsewhere writes, until a valid square arrives or status is
 * moved away by KillPowerOp. It then animates the change, decrements lM.powerOpInfo and calls
 * PowerOpFinished, which charges one owned use and hands control back to the operators.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PowerOpManager : MonoBehaviour
{
	/// <summary>
	/// Count of real power-ops; Swap..Plus1 below are indices 0 to 6 into every per-op array, and
	/// the loops over ops all stop here.
	/// </summary>
	public const int NumPowerOps = 7;

	/// <summary>
	/// Sentinel used for lP.currentPowerOp and lP.currentOperator when nothing is selected.
	/// </summary>
	public const int None = -1;

	public const int Swap = 0;
	public const int Shuffle = 1;
	public const int Nuke = 2;
	public const int Spin = 3;
	public const int Snipe = 4;
	public const int Multiplier = 5;
	public const int Plus1 = 6;
	/// <summary>
	/// Not a power-op: only a row of powerOpIcon (sized 8), with column 0 the lock icon and column
	/// 1 the logo used in helper alerts.
	/// </summary>
	public const int Locked = 7;


	/// <summary>
	/// Values for toolPurchaseState; RunToolPurchase loops until outside code or BuyTool sets
	/// ToolPurchaseExit, and the tier values start a purchase of tier 0, 1 or 2.
	/// </summary>
	private const int WaitingForInput = 0;
	public const int ToolPurchaseExit = 1;
	public const int ToolPurchaseTier1 = 2;
	public const int ToolPurchaseTier2 = 3;
	public const int ToolPurchaseTier3 = 4;

	/// <summary>
	/// Values for status: Off when idle, On while an op's effect is being applied, and the two
	/// waiting states while a Do* coroutine polls for input; KillPowerOp and the Do* loops depend
	/// on these.
	/// </summary>
	public const int Off = 0;
	public const int On = 1;
	public const int WaitingForChosenSquare = 2;
	public const int WaitingToSwap = 3;
	

    private WorldCoords wC;
	private TextManager tM;
	private Economy eC;
	private PlayerStats pS;
	private NumbersGameMain nG;
	private LevelPlayer lP;
	private LevelDisplayer lD;
	private LevelManager lM;
	private SoundManager sM;
	private ScreenEffects sE;
	private Highlighter hL;

	
	public string[] powerOpName;
	public bool[] powerOpLocked;
	public int[] levelUnlocks;

	/// <summary>
	/// Owned count per power-op, decremented on each use in normal levels and increased by
	/// purchases or free grants.
	/// </summary>
	public int[] powerOpOwned;
	/// <summary>
	/// Snapshot arrays filled by SavePlayerPowerOps and read back by RestorePlayerPowerOps, so a
	/// tutorial can hand out temporary helpers without losing the player's own.
	/// </summary>
	private int[] powerOpOwnedCopy;
	
	/// <summary>
	/// Indexed [op, state]: state 0 is the active icon and 1 the dimmed one shown for unchosen ops.
	/// </summary>
	public Texture2D[,] powerOpIcon;
	public Texture2D powerOpBadge, powerOpBadgeBuy;
	private Texture2D[] powerOpInfoImage;
	
	private Texture2D spinHighlight, nukeHighlight, snipeHighlight, shuffleHighlight, plus1Highlight;

	private string[] powerOpDescription;

    /// <summary>
    /// Persisted; gives three chosen slots instead of two outside the 200000 level.
    /// </summary>
    public bool thirdSlotBought;
    /// <summary>
    /// Persisted and true until the first visit to the purchase panel, which then shows a one-off
    /// explainer and coin top-up.
    /// </summary>
    bool neverBoughtHelper;
	
	private GameObject choosePowerOpDisplayObject;
	private Vector3 origPowerOpScale;
	
	public bool[] powerOpChosen;
	private bool[] powerOpChosenCopy;
	/// <summary>
	/// Indices of chosen ops in the order they will be dropped, oldest first; sized to the slot
	/// count by SetUpToolBox and shifted by SelectPowerOp.
	/// </summary>
	private int[] lastChosen;
	public bool choosePowerOpVisible;

	private GameObject instructionDisplayObject;

	private GameObject infoDisplayObject;

	private GameObject purchaseToolDisplayObject;
	public int toolPurchaseState;
	public bool purchaseToolVisible;



	
	public int status;
	/// <summary>
	/// Square picked by the player during a Do* coroutine; -1 in chosenX means nothing picked yet.
	/// Input code writes these fields.
	/// </summary>
	public int chosenX, chosenY;
	
	private Texture2D luckySpinSquare;
	/// <summary>
	/// Shared by DoSpin and the NextSpin tween callback: spins left, the number shown on the last
	/// spin, and the current tween time.
	/// </summary>
	private int numSpins, spinResult;
	private float spinSpeed;


	public bool instructionOn;


	void Awake()
	{
		wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
		tM = (TextManager)FindObjectOfType(typeof(TextManager));
		eC = (Economy)FindObjectOfType(typeof(Economy));
		pS = (PlayerStats)FindObjectOfType(typeof(PlayerStats));
		nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
		lP = (LevelPlayer)FindObjectOfType(typeof(LevelPlayer));
		lM = (LevelManager)FindObjectOfType(typeof(LevelManager));
		lD = (LevelDisplayer)FindObjectOfType(typeof(LevelDisplayer));
		sM = (SoundManager)FindObjectOfType(typeof(SoundManager));
        sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
		hL = (Highlighter)FindObjectOfType(typeof(Highlighter));

		powerOpName = new string[NumPowerOps];
		powerOpName[Swap] = "SWAP";
		powerOpName[Shuffle] = "SHUFFLE";
		powerOpName[Spin] = "SPIN";
		powerOpName[Snipe] = "SNIPE";
        powerOpName[Nuke] = "NUKE";
		powerOpName[Multiplier] = "HI-SCORE";
		powerOpName[Plus1] = "PLUS 1";

		// Second dimension holds the active (0) and dimmed (1) icon; row Locked uses both columns
		// for lock and logo art.
		powerOpIcon = new Texture2D[8,2];
		powerOpIcon[Swap,0] = Resources.Load ("POWER OPS/swap") as Texture2D;
		powerOpIcon[Swap,1] = Resources.Load ("POWER OPS/swapoff") as Texture2D;
		powerOpIcon[Shuffle,0] = Resources.Load ("POWER OPS/shuffle") as Texture2D;
		powerOpIcon[Shuffle,1] = Resources.Load ("POWER OPS/shuffleoff") as Texture2D;
		powerOpIcon[Spin,0] = Resources.Load ("POWER OPS/spin") as Texture2D;
		powerOpIcon[Spin,1] = Resources.Load ("POWER OPS/spinoff") as Texture2D;
		powerOpIcon[Snipe,0] = Resources.Load ("POWER OPS/snipe") as Texture2D;
		powerOpIcon[Snipe,1] = Resources.Load ("POWER OPS/snipeoff") as Texture2D;
		powerOpIcon[Nuke,0] = Resources.Load ("POWER OPS/nuke") as Texture2D;
		powerOpIcon[Nuke,1] = Resources.Load ("POWER OPS/nukeoff") as Texture2D;
		powerOpIcon[Multiplier,0] = Resources.Load ("POWER OPS/multiply") as Texture2D;
		powerOpIcon[Multiplier,1] = Resources.Load ("POWER OPS/multiplyoff") as Texture2D;
		powerOpIcon[Plus1,0] = Resources.Load ("POWER OPS/plus1") as Texture2D;
		powerOpIcon[Plus1,1] = Resources.Load ("POWER OPS/plus1off") as Texture2D;
		powerOpIcon[Locked,0] = Resources.Load ("POWER OPS/locked") as Texture2D;
        powerOpIcon[Locked, 1] = Resources.Load("POWER OPS/PowerOpLogo") as Texture2D;

		powerOpBadge = Resources.Load ("OPERATORS/opcounton") as Texture2D;
		powerOpBadgeBuy = Resources.Load ("POWER OPS/opcountbuy") as Texture2D;
		
		powerOpInfoImage = new Texture2D[NumPowerOps];
		powerOpInfoImage[Swap] = Resources.Load ("POWER OPS/SwapInstruction") as Texture2D;
		powerOpInfoImage[Shuffle] = Resources.Load ("POWER OPS/ShuffleInstruction") as Texture2D;
		powerOpInfoImage[Snipe] = Resources.Load ("POWER OPS/SnipeInstruction") as Texture2D;
        powerOpInfoImage[Plus1] = Resources.Load("POWER OPS/Plus1Instruction") as Texture2D;
		powerOpInfoImage[Nuke] = Resources.Load ("POWER OPS/NukeInstruction") as Texture2D;
		powerOpInfoImage[Spin] = Resources.Load ("POWER OPS/SpinInstruction") as Texture2D;
		powerOpInfoImage[Multiplier] = Resources.Load ("POWER OPS/MultiplierInstruction") as Texture2D;
		
        snipeHighlight      =  Resources.Load("POWER OPS/snipeHighlight") as Texture2D;
        nukeHighlight       =  Resources.Load("POWER OPS/nukeHighlight") as Texture2D;
        spinHighlight       =  Resources.Load("POWER OPS/spinHighlight") as Texture2D;
        shuffleHighlight    =  Resources.Load("POWER OPS/shuffleHighlight") as Texture2D;
        plus1Highlight      =  Resources.Load("POWER OPS/plus1Highlight") as Texture2D;
        
		// Level at which each op unlocks; UnlockPowerOp flow uses PowerOpToUnlock to match these
		// against a level number.
		levelUnlocks = new int[NumPowerOps];
		levelUnlocks[Swap] = 6;
		levelUnlocks[Plus1] = 8;
		levelUnlocks[Shuffle] = 11;
        levelUnlocks[Nuke] = 17;
		levelUnlocks[Spin] = 22;
		levelUnlocks[Snipe] = 27;
		levelUnlocks[Multiplier] = 36;

		powerOpDescription = new string[NumPowerOps];
		powerOpDescription[Swap] = "Switches position of 2 numbers\nhorizontally or vertically";
		powerOpDescription[Shuffle] = "Changes all uncaptured numbers\nto new random numbers";		
        powerOpDescription[Spin] = "70% chance of capturing\nany square you choose";
		powerOpDescription[Snipe] = "Clears any square\nof your choice";
		powerOpDescription[Nuke] = "Changes all occurences of a number\nto new random numbers";
		powerOpDescription[Multiplier] = "Introducess 2 score multipliers\ninto the level";
        powerOpDescription[Plus1] = "Adds 1 to any number\nin the level";

        luckySpinSquare     = Resources.Load("POWER OPS/squareSpin") as Texture2D;

		powerOpOwnedCopy = new int[NumPowerOps];
		powerOpChosenCopy = new bool[NumPowerOps];

        // Defaults to true, so a player with no saved key sees the first-purchase explainer.
        neverBoughtHelper = PlayerPrefsX.GetBool("neverBoughtHelper", true);
	}


	/// <summary>
	/// Builds the three menu objects off screen at wC.hidden, then loads and repairs the saved
	/// arrays. Must run after Awake, because it reads levelUnlocks and pS, and before any menu or
	/// power-op coroutine, which all use the objects and arrays set here.
	/// </summary>
	public void InitPowerOpManager()
	{
        choosePowerOpDisplayObject = Instantiate((GameObject)Resources.Load("POWER OPS/ToolBox", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight(choosePowerOpDisplayObject, wC.worldHeight * 0.65f);
		// The unscaled size of the first button is kept so chosen ops can be shown at full size
		// and unchosen ones at 0.75 of it.
		origPowerOpScale = choosePowerOpDisplayObject.transform.FindChild("PowerOp" + 0).transform.localScale;
		for(int n = 0; n < NumPowerOps; n++)
		{
			// Each button learns its own index so its PowerOpSelector can report which op was
			// tapped.
			choosePowerOpDisplayObject.transform.FindChild ("PowerOp" + n).GetComponent<PowerOpSelector>().powerOpNum = n;
		}

        infoDisplayObject = Instantiate((GameObject)Resources.Load("POWER OPS/ToolInfo", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight(infoDisplayObject, wC.worldHeight * 0.9f);


        instructionDisplayObject = Instantiate((GameObject)Resources.Load("POWER OPS/HelperInstruction", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;


        purchaseToolDisplayObject = Instantiate((GameObject)Resources.Load("POWER OPS/ToolPurchase", typeof(GameObject)), wC.hidden, Quaternion.identity) as GameObject;
		tM.ScaleGameObjectToHeight(purchaseToolDisplayObject, wC.worldHeight * 0.8f);

		powerOpOwned = PlayerPrefsX.GetIntArray ("powerOpOwned", 0, NumPowerOps);
		powerOpLocked = PlayerPrefsX.GetBoolArray ("powerOpLocked", true, NumPowerOps);
        // A saved unlock array shorter than NumPowerOps is grown. The old entries are kept, new
        // slots start false (unlocked), and Plus1 is set from the level reached. For example, with
        // an old length of 6 and levelReached 10, 10 > 8 unlocks Plus1, while levelReached 8
        // leaves it locked. Every unlocked op then gets an owned count of 3.
        if (powerOpLocked.Length < NumPowerOps)
        {
            Debug.Log("Found unlocked list from previous version");
            int prevNum = powerOpLocked.Length;
            bool[] temp = new bool[NumPowerOps];
            for (int n = 0; n < prevNum; n++)
            {
                temp[n] = powerOpLocked[n];
            }
            powerOpLocked = new bool[NumPowerOps];
            for (int n = 0; n < prevNum; n++)
            {
                powerOpLocked[n] = temp[n];
            }
            if (pS.levelReached > levelUnlocks[Plus1])
            {
                powerOpLocked[Plus1] = false;
            }
            else {
                powerOpLocked[Plus1] = true;
            }
            PlayerPrefsX.SetBoolArray ("powerOpLocked", powerOpLocked);
            for (int n = 0; n < NumPowerOps; n++)
            {
                if (!powerOpLocked[n])
                {
                    powerOpOwned[n] = 3;
                }
            }
            PlayerPrefsX.SetIntArray("powerOpOwned", powerOpOwned);
        }
		thirdSlotBought = PlayerPrefsX.GetBool ("thirdSlotBought", false);
		powerOpChosen = PlayerPrefsX.GetBoolArray ("powerOpChosen", false, NumPowerOps);
		
		// When no op is chosen at all, a default set is chosen. Plus1 is picked only if Swap is
		// unlocked, and Shuffle only if Plus1 is unlocked too and the third slot is bought.
		bool defaultsNeeded = true;
		for (int n = 0; n < NumPowerOps; n++) {
			if (powerOpChosen [n]) {
				defaultsNeeded = false;
            }
		}
        if (defaultsNeeded)
        {
            if (!powerOpLocked[Swap])
            {
                powerOpChosen[Swap] = true;
            
                if (!powerOpLocked[Plus1])
                {
                    powerOpChosen[Plus1] = true;

                    if (thirdSlotBought && !powerOpLocked[Shuffle])
                    {
                        powerOpChosen[Shuffle] = true;
                    }
                }
            }
            PlayerPrefsX.SetBoolArray("powerOpChosen", powerOpChosen);
		}
        // Runs on every start so that stored choices always respect unlock state and slot count
        // before any menu reads them.
        FixBuggyData();
        status = Off;

	}

    /// <summary>
    /// Clears any choice of a locked op, then keeps only the first numSlots chosen ops in index
    /// order. Example: without the third slot and with ops 0, 1 and 6 chosen, the count reaches 3
    /// at op 6, which is unchosen. The result is saved.
    /// </summary>
    void FixBuggyData()
    {
        for(int n = 0; n < NumPowerOps; n++)
        {
            if(powerOpChosen[n] && powerOpLocked[n])
            {
                powerOpChosen[n] = false;
            }
        }
        int numChosen = 0;
        int numSlots;
        if(thirdSlotBought)
        {
            numSlots = 3;
        }
        else
        {
            numSlots = 2;
        }
        for(int n = 0; n < NumPowerOps; n++)
        {
            if(powerOpChosen[n])
            {
                numChosen++;
                if (numChosen > numSlots)
                {
                    powerOpChosen[n] = false;
                }
            }
        }
        PlayerPrefsX.SetBoolArray("powerOpChosen", powerOpChosen);
    }

	/// <summary>
	/// Sets and saves the third slot, then fills it with the lowest-index op that is unlocked and
	/// not chosen yet. If there is none, the chosen set is left as it is.
	/// </summary>
	public void AddThirdSlot()
	{
		thirdSlotBought = true;
		PlayerPrefsX.SetBool("thirdSlotBought", thirdSlotBought);
        for(int n = 0; n < NumPowerOps; n++)
        {
            if((!powerOpLocked[n]) && (!powerOpChosen[n]))
            {
                powerOpChosen[n] = true;
                break;
            }
        }
		PlayerPrefsX.SetBoolArray ("powerOpChosen", powerOpChosen);
	}

	public void RestoreThirdSlot()
	{
		AddThirdSlot();
	}

	/// <summary>
	/// Shows a blocking alert for a tapped op that cannot be used: a special message for HI-SCORE
	/// at level 100000, otherwise the level that unlocks it. The dark layer is moved to -8 so it
	/// covers the toolbox, then restored to the toolbox depth of -6.5.
	/// </summary>
	IEnumerator LockedPowerOp (int pNum)
	{
		Messenger m = new Messenger();
        sE.SetDarkDepth(-8f);
        sE.DarkenScreen();
        if ((nG.currentLevel == 100000) && (pNum == Multiplier))
        {
            m.Alert("UNAVAILABLE", "'HI-SCORE'\nis not available in\nCustom Freeplay\nas there is no\nscoring", powerOpIcon[Multiplier, 1]);
        }
        else {
            m.Alert("LOCKED!!", "Unlock by reaching\nlevel " + levelUnlocks[pNum], powerOpIcon[Locked, 0]);
        }
		// Messenger.response stays 0 until the player answers; the coroutine polls it once per
		// frame.
		while( m.response == 0)
		{
			yield return null;
		}
		yield return new WaitForSeconds (0.25f);
        sE.SetDarkDepth(-6.5f);
        sE.DarkenScreen();
	}

	public IEnumerator OfferExtraSlot()
	{
		Messenger m = new Messenger();
        sE.SetDarkDepth(-8f);
        sE.DarkenScreen();
		Purchaser pU = (Purchaser)FindObjectOfType(typeof(Purchaser));
		string price = pU.GetPrice (Purchaser.snProductIDPowerOpSlot);
		// If the store returns an empty price, no offer is shown and only the dark layer is
		// restored.
		if(price != String.Empty)
		{
			m.Choice("EXTRA SLOT!", "Use 3 Helpers on\nevery level ?\n\nBuy extra slot\nfor " + price, "Buy");
			while( m.response == 0)
			{
				yield return null;
			}
			yield return new WaitForSeconds (0.25f);
			// Response 1 is the Buy choice; any other answer skips the purchase.
			if(m.response == 1)
			{
				pU.BuyProduct (Purchaser.snProductIDPowerOpSlot);
				// Waits for the store to leave its Processing state. A success redraws the
				// toolbox, and any other end state shows the error alert.
				while(pU.purchaseState == Purchaser.Processing)
				{
					yield return null;
				}
				if(pU.purchaseState == Purchaser.PurchaseSucceeded)
				{
					SetUpToolBox();
				}
				else {
					m.Alert("OOPS - ERROR", "Extra slot\nis not available\nto buy\n\n\nPlease check internet\nconnection and\ntry again\n");
					while( m.response == 0)
					{
						yield return null;
					}
				}
			}
		}
        sE.SetDarkDepth(-6.5f);
        sE.DarkenScreen();
	}

	/// <summary>
	/// Counts unlocked ops, or all seven at level 100000, where lock state is ignored throughout
	/// this class.
	/// </summary>
	public int NumPowerOpsAvailable()
	{
		int numPowerOps= 0;
		for(int n = 0; n < NumPowerOps; n++)
		{
			if(!powerOpLocked[n] || (nG.currentLevel == 100000))
			{
				numPowerOps++;
			}
		}
		return numPowerOps;
	}

	public bool PowerOpsAvailable()
	{
		for(int n = 0; n < NumPowerOps; n++)
		{
			if(!powerOpLocked[n] || (nG.currentLevel == 100000))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Saves the player's ops first so RestorePlayerPowerOps can undo this. It then makes pNum the
	/// only chosen op with exactly count uses. Nothing is written to PlayerPrefs, so the saved
	/// choices are not changed.
	/// </summary>
	public void AddTutorialPowerOp(int pNum, int count)
	{
		SavePlayerPowerOps();
		for(int n = 0; n < NumPowerOps; n++)
		{
			if(n == pNum)
			{
				powerOpChosen[n] = true;
				powerOpOwned[n] = count;
			}
			else {
				powerOpChosen[n] = false;
			}
		}
	}

	/// <summary>
	/// Copies into the snapshot arrays; a second call before a restore overwrites the first
	/// snapshot.
	/// </summary>
	public void SavePlayerPowerOps()
	{
		for(int n = 0; n < NumPowerOps; n++)
		{
			powerOpOwnedCopy[n] = powerOpOwned[n];
			powerOpChosenCopy[n] = powerOpChosen[n];
		}
	}

    public void ClearChosenHelpers()
    {
        for (int n = 0; n < NumPowerOps; n++)
        {
            powerOpChosen[n] = false;
        }
    }

	public void RestorePlayerPowerOps()
	{
		for(int n = 0; n < NumPowerOps; n++)
		{
			powerOpOwned[n] = powerOpOwnedCopy[n];
			powerOpChosen[n] = powerOpChosenCopy[n];
		}
	}

	/// <summary>
	/// Grants count uses of pNum and makes it chosen. If more ops are available than slots, the
	/// lowest-index chosen op is unchosen first to make room. When that op is pNum itself, it is
	/// chosen again, so the number of chosen ops stays the same. Both arrays are saved.
	/// </summary>
	public void AddFreePowerOps(int pNum, int count)
	{
        bool changeChosen = false;
        powerOpOwned[pNum] += count;


        if (thirdSlotBought)
        {
            if (NumPowerOpsAvailable() > 3)
            {
                changeChosen = true;
            }
        }
        else {
            if (NumPowerOpsAvailable() > 2)
            {
                changeChosen = true;
            }
        }
        if (changeChosen)
        {
            for(int n = 0; n < NumPowerOps; n++)
            {
                if (powerOpChosen[n])
                {
                    powerOpChosen[n] = false;
                    break;
                }
            }
        }
        powerOpChosen[pNum] = true;
		PlayerPrefsX.SetBoolArray ("powerOpChosen", powerOpChosen);
		PlayerPrefsX.SetIntArray ("powerOpOwned", powerOpOwned);
	}




	/// <summary>
	/// Slides in the toolbox and waits for the player to confirm, but only when there are more
	/// available ops than slots; otherwise the current choices stand and nothing is shown. At level
	/// 200000 the slot count comes from the challenge difficulty (2 for Hard, else 1), and the
	/// choice is reset to Swap plus Plus1 on Hard.
	/// </summary>
	public IEnumerator AssignPowerOps()
	{
        ChallengeManager cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));
        int numSlots;
        if (nG.currentLevel == 200000)
        {
            if (cM.currentPrizeChallenge == ChallengeManager.Hard)
            {
                numSlots = 2;
            }
            else {
                numSlots = 1;
            }
        }
        else {
            if (thirdSlotBought)
            {
                numSlots = 3;
            }
            else
            {
                numSlots = 2;
            }
        }
		// With no more available ops than slots there is nothing to choose.
		if (NumPowerOpsAvailable() <= numSlots)
			yield break;


        if (nG.currentLevel == 200000)
        {
            for(int n = 0; n < NumPowerOps; n++)
            {
                powerOpChosen[n] = false;
            }
            powerOpChosen[Swap] = true;
            if(cM.currentPrizeChallenge == ChallengeManager.Hard)
            {
                powerOpChosen[Plus1] = true;
            }
        }

		SetUpToolBox();

        sE.SetDarkDepth(-6.5f);
        sE.DarkenScreen();


        choosePowerOpDisplayObject.transform.position = new Vector3 (-wC.worldWidth, Camera.main.transform.position.y, -7);
		LeanTween.moveX(choosePowerOpDisplayObject, 0f, 0.3f).setEase(LeanTweenType.easeOutQuad);
		choosePowerOpVisible = true;
		
		yield return new WaitForSeconds (0.3f);
		// Cleared before waiting so a leftover value cannot close the menu. Value 1, set by
		// outside code, means the player confirmed.
		nG.choiceMade = 0;
		
		while (nG.choiceMade != 1)
		{
			yield return null;
		}
		nG.choiceMade = 0;
		choosePowerOpVisible = false;
		LeanTween.moveX(choosePowerOpDisplayObject, wC.worldWidth, 0.3f).setEase(LeanTweenType.easeInQuad);
		yield return new WaitForSeconds (0.3f);
        sE.SetDarkDepthDefault();
        sE.DarkenScreen();
		// Parked back at the hidden spot after the slide-out so it cannot be seen or tapped.
		choosePowerOpDisplayObject.transform.position = wC.hidden;
	}


	/// <summary>
	/// Redraws every button from the current state and rebuilds lastChosen. Its length is the slot
	/// count, and it is filled with chosen ops in index order, which makes the lowest-index chosen
	/// op the first one dropped by SelectPowerOp. The ExtraTool button, which offers the third
	/// slot, shows only in normal levels without it.
	/// </summary>
	private void SetUpToolBox()
	{
        ChallengeManager cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));
		if(nG.currentLevel == 200000)
		{
			choosePowerOpDisplayObject.transform.FindChild("ExtraTool").gameObject.SetActive(false);
            if (cM.currentPrizeChallenge == ChallengeManager.Hard)
            {
                choosePowerOpDisplayObject.transform.FindChild("Instruction").GetComponent<TextMesh>().text = "Choose 2 Helpers for this challenge";
                lastChosen = new int[2];

            }
            else {
                choosePowerOpDisplayObject.transform.FindChild("Instruction").GetComponent<TextMesh>().text = "Choose 1 Helper for this challenge";
                lastChosen = new int[1];
            }
		}
        else {
            if (thirdSlotBought)
            {
                choosePowerOpDisplayObject.transform.FindChild("Instruction").GetComponent<TextMesh>().text = "Choose 3 Helpers for this level";
                lastChosen = new int[3];
                choosePowerOpDisplayObject.transform.FindChild("ExtraTool").gameObject.SetActive(false);
            }
            else
            {
                choosePowerOpDisplayObject.transform.FindChild("Instruction").GetComponent<TextMesh>().text = "Choose 2 Helpers for this level";
                lastChosen = new int[2];
                choosePowerOpDisplayObject.transform.FindChild("ExtraTool").gameObject.SetActive(true);
            }
        }
		int numSlots;
        if (nG.currentLevel == 200000)
        {
            if (cM.currentPrizeChallenge == ChallengeManager.Hard)
            {
                numSlots = 2;
            }
            else {
                numSlots = 1;
            }
        }
        else {
            if (thirdSlotBought)
            {
                numSlots = 3;
            }
            else
            {
                numSlots = 2;
            }
        }
        int lastN = 0;
        for (int n = 0; n < NumPowerOps; n++)
        {
            GameObject powerOpButton = choosePowerOpDisplayObject.transform.FindChild("PowerOp" + n).gameObject;
            GameObject powerOpNameObject = choosePowerOpDisplayObject.transform.FindChild("Name" + n).gameObject;
            // Locked ops, unless at level 100000, get the lock icon at reduced size with no name
            // or count badge.
            if ((powerOpLocked[n]) && (nG.currentLevel != 100000))
            {
                powerOpButton.transform.localScale = origPowerOpScale * 0.75f;
                powerOpButton.GetComponent<Renderer>().material.mainTexture = powerOpIcon[Locked, 0];
                powerOpButton.transform.FindChild("CountBadge").gameObject.SetActive(false);
                powerOpNameObject.GetComponent<TextMesh>().text = "";
            }
            else
            {
                if (powerOpChosen[n])
                {
                    powerOpButton.GetComponent<Renderer>().material.mainTexture = powerOpIcon[n, 0];
                    powerOpButton.transform.localScale = origPowerOpScale;
                    // More chosen ops than slots are left out of lastChosen and sent as an
                    // analytics event instead, which avoids writing past the array.
                    if (lastN < numSlots)
                    {
                        lastChosen[lastN] = n;
                    }
                    else
                    {
                        Dictionary<string, object> eventParams3 = new Dictionary<string, object>();
                        eventParams3.Add("Result", lastN);
                        UnityEngine.Analytics.Analytics.CustomEvent("Too many helpers chosen", eventParams3);
                    }
                    lastN++;
                }
                else
                {
                    powerOpButton.GetComponent<Renderer>().material.mainTexture = powerOpIcon[n, 1];

                    powerOpButton.transform.localScale = origPowerOpScale * 0.75f;
                }
                powerOpNameObject.GetComponent<TextMesh>().text = powerOpName[n];
                // The owned-count badge shows only when at least one is owned and not at level
                // 100000 or 200000.
                if ((powerOpOwned[n] > 0) && (nG.currentLevel != 100000) && (nG.currentLevel != 200000))
                {
                    powerOpButton.transform.FindChild("CountBadge").gameObject.SetActive(true);
                    powerOpButton.transform.FindChild("CountBadge").FindChild("Count").GetComponent<TextMesh>().text = powerOpOwned[n] + "";
                }
                else
                {
                    powerOpButton.transform.FindChild("CountBadge").gameObject.SetActive(false);
                }
            }
        }
	}

	
	/// <summary>
	/// Handles a tap on a toolbox button. An op that is already chosen is ignored, and a locked op
	/// shows the locked alert. Otherwise the tapped op is chosen and the oldest in lastChosen is
	/// unchosen, so the slot count never changes. Example with two slots: lastChosen {0, 6}, tap 1
	/// → op 0 dims, lastChosen becomes {6, 1}.
	/// </summary>
	public IEnumerator SelectPowerOp(int pNum)
	{
        if (powerOpChosen[pNum])
        {
            yield break;
        }
		if ((powerOpLocked[pNum]) && (nG.currentLevel != 100000))
		{
			yield return StartCoroutine(LockedPowerOp (pNum));
			yield break;
		}
		GameObject powerOpButton = choosePowerOpDisplayObject.transform.FindChild("PowerOp" + pNum).gameObject;
		powerOpButton.GetComponent<Renderer>().material.mainTexture = powerOpIcon[pNum,0];
		LeanTween.scale(powerOpButton, origPowerOpScale, 0.1f);
        powerOpChosen[pNum] = true;
        powerOpButton = choosePowerOpDisplayObject.transform.FindChild("PowerOp" + lastChosen[0]).gameObject;
        powerOpButton.GetComponent<Renderer>().material.mainTexture = powerOpIcon[lastChosen[0],1];
		LeanTween.scale(powerOpButton, origPowerOpScale * 0.75f, 0.1f);
        powerOpChosen[lastChosen[0]] = false;
        // Choices made at level 200000 are not saved, so the player's normal selection survives
        // the challenge.
        if (nG.currentLevel != 200000)
        {
		    PlayerPrefsX.SetBoolArray ("powerOpChosen", powerOpChosen);
        }
		yield return new WaitForSeconds (0.1f);
        if (nG.currentLevel == 200000)
        {
            ChallengeManager cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));
            if (cM.currentPrizeChallenge == ChallengeManager.Hard)
            {
                lastChosen[0] = lastChosen[1];
                lastChosen[1] = pNum;
            }
            else {
                lastChosen[0] = pNum;
            }
        }
        else
        {
            if (thirdSlotBought)
            {
                lastChosen[0] = lastChosen[1];
                lastChosen[1] = lastChosen[2];
                lastChosen[2] = pNum;
            }
            else
            {
                lastChosen[0] = lastChosen[1];
                lastChosen[1] = pNum;
            }
        }
	}


	/// <summary>
	/// Fills the info panel, with lock text and unlock level for locked ops and name plus
	/// description for the rest. It then slides the panel in and waits until outside code sets
	/// choiceMade to 2.
	/// </summary>
	public IEnumerator ShowInfo()
	{
        sE.SetDarkDepth(-7.5f);
        sE.DarkenScreen();
		infoDisplayObject.transform.position = new Vector3 (-wC.worldWidth, Camera.main.transform.position.y, -8);
		for(int n = 0; n < NumPowerOps; n++)
		{
			if((powerOpLocked[n]) && (nG.currentLevel != 100000))
			{
				infoDisplayObject.transform.FindChild("PowerOp" + n).GetComponent<Renderer>().material.mainTexture = powerOpIcon[Locked, 0];
				infoDisplayObject.transform.FindChild("Cost" + n).GetComponent<TextMesh>().text = "Unlocks at level " + levelUnlocks[n];
			}
			else
			{
				infoDisplayObject.transform.FindChild("PowerOp" + n).GetComponent<Renderer>().material.mainTexture = powerOpIcon[n, 0];
				infoDisplayObject.transform.FindChild("Cost" + n).GetComponent<TextMesh>().text = "<size=120>" + powerOpName[n] + "</size>\n" + powerOpDescription[n];
			}
		}

		LeanTween.moveX(infoDisplayObject, 0f, 0.3f).setEase(LeanTweenType.easeOutQuad);
		yield return new WaitForSeconds (0.3f);
		nG.choiceMade = 0;
		
		while (nG.choiceMade != 2)
		{
			yield return null;
		}
		nG.choiceMade = 0;
		LeanTween.moveX(infoDisplayObject, wC.worldWidth, 0.3f).setEase(LeanTweenType.easeOutQuad);
		yield return new WaitForSeconds (0.3f);
        sE.SetDarkDepth(-6.5f);
        sE.DarkenScreen();
		infoDisplayObject.transform.position = wC.hidden;
	}


	/// <summary>
	/// Runs the purchase panel for one op until toolPurchaseState becomes ToolPurchaseExit. Outside
	/// code sets a tier state from a button, and BuyTool then sets Exit on success or
	/// WaitingForInput after opening the coin store.
	/// </summary>
	public IEnumerator RunToolPurchase(int pNum)
	{
        sE.DarkenScreen();
        // First visit only: explains helpers, then tops coins up to 5000. For example, 1200 coins
        // shows the reward claimer for 3800 and adds 3800. The flag is saved afterwards so this
        // never repeats.
        if (neverBoughtHelper)
        {
            Messenger m = new Messenger();
            if (pS.coins < 5000)
            {
                m.Alert("GETTING HELPERS", "You can use COINS to\nbuy more HELPERS\n\nLet's boost your stash to\n<size=75>5000 coins!!</size>", powerOpIcon[Locked, 1]);
            }
            else {
                m.Alert("GETTING HELPERS", "Use your COINS to\nbuy more HELPERS\n\nRemember to play\nCHALLENGES to win\nFREE coins", powerOpIcon[Locked, 1]);
            }
            while (m.response == 0)
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.3f);
            if (pS.coins < 5000)
            {
                RewardClaimer rC = (RewardClaimer)FindObjectOfType(typeof(RewardClaimer));
                yield return StartCoroutine(rC.ActivateRewardClaimer(5000 - pS.coins, RewardClaimer.Coins));
                pS.AddCoins(5000 - pS.coins);
            }

            neverBoughtHelper = false;
            PlayerPrefsX.SetBool("neverBoughtHelper", neverBoughtHelper);
        }
		purchaseToolDisplayObject.transform.FindChild("Title").GetComponent<TextMesh>().text = "Get " + powerOpName[pNum];
		purchaseToolDisplayObject.transform.FindChild("Icon").GetComponent<Renderer>().material.mainTexture = powerOpInfoImage[pNum];
		purchaseToolDisplayObject.transform.FindChild("Description").GetComponent<TextMesh>().text = powerOpDescription[pNum];
		purchaseToolDisplayObject.transform.FindChild("1").GetComponent<Renderer>().material.mainTexture = powerOpIcon[pNum,0];
		// The "3-n" and "7-n" objects repeat the icon three and seven times to picture the 3- and
		// 7-use tiers.
		for(int n = 0; n < 3; n++)
		{
			purchaseToolDisplayObject.transform.FindChild("3-" + n).GetComponent<Renderer>().material.mainTexture = powerOpIcon[pNum,0];
		}
		for(int n = 0; n < 7; n++)
		{
			purchaseToolDisplayObject.transform.FindChild("7-" + n).GetComponent<Renderer>().material.mainTexture = powerOpIcon[pNum,0];
		}
		
		GameObject buttonObj = purchaseToolDisplayObject.transform.FindChild("Buy1").gameObject;
		GameObject textObj = buttonObj.transform.FindChild("ButtonText").gameObject;
		GameObject symbObj = buttonObj.transform.FindChild("Coin").gameObject;
		// Tier 0, 1 and 2 costs come from Economy and are shown with thousands separators, for
		// example 12500 as "12,500".
		textObj.GetComponent<TextMesh>().text = string.Format("{0:#,##0}", eC.GetCostPowerOp(pNum, 0));
		tM.CentreObjects(textObj, symbObj, buttonObj.transform.position.x);
		buttonObj = purchaseToolDisplayObject.transform.FindChild("Buy3").gameObject;
		textObj = buttonObj.transform.FindChild("ButtonText").gameObject;
		symbObj = buttonObj.transform.FindChild("Coin").gameObject;
		textObj.GetComponent<TextMesh>().text = string.Format("{0:#,##0}", eC.GetCostPowerOp(pNum, 1));
		tM.CentreObjects(textObj, symbObj, buttonObj.transform.position.x);
		buttonObj = purchaseToolDisplayObject.transform.FindChild("Buy7").gameObject;
		textObj = buttonObj.transform.FindChild("ButtonText").gameObject;
		symbObj = buttonObj.transform.FindChild("Coin").gameObject;
		textObj.GetComponent<TextMesh>().text = string.Format("{0:#,##0}", eC.GetCostPowerOp(pNum, 2));
		tM.CentreObjects(textObj, symbObj, buttonObj.transform.position.x);
		purchaseToolDisplayObject.transform.FindChild("Stash").FindChild("ButtonText").GetComponent<TextMesh>().text = string.Format("{0:#,##0}", pS.coins);

		
		purchaseToolDisplayObject.transform.position = new Vector3 (-wC.worldWidth, 0, -6);
		LeanTween.moveX(purchaseToolDisplayObject, 0f, 0.3f).setEase(LeanTweenType.easeOutQuad);
		toolPurchaseState = WaitingForInput;
		purchaseToolVisible = true;
		
		
		while (toolPurchaseState != ToolPurchaseExit)
		{
			// The coin stash label is refreshed each frame while waiting, so coins gained in the
			// store are shown.
			while(toolPurchaseState == WaitingForInput)
			{
				purchaseToolDisplayObject.transform.FindChild("Stash").FindChild("ButtonText").GetComponent<TextMesh>().text = string.Format("{0:#,##0}", pS.coins);
				yield return null;
			}
			if(toolPurchaseState == ToolPurchaseTier1)
			{
                yield return StartCoroutine(BuyTool(pNum, 0));
			}
			if(toolPurchaseState == ToolPurchaseTier2)
			{
                yield return StartCoroutine(BuyTool(pNum, 1));
			}
			if(toolPurchaseState == ToolPurchaseTier3)
			{
                yield return StartCoroutine(BuyTool(pNum, 2));
			}
		}
		purchaseToolVisible = false;
        sE.LightenScreen();
		LeanTween.moveX(purchaseToolDisplayObject, wC.worldWidth, 0.3f).setEase(LeanTweenType.easeInQuad);
		yield return new WaitForSeconds (0.3f);
		purchaseToolDisplayObject.transform.position = wC.hidden;
	}


	/// <summary>
	/// When PlayerStats.BuyPowerOp returns true, the tier maps to 1, 3 or 7 uses, which are added
	/// and saved, and the panel is told to exit. Otherwise the coin store runs and the panel goes
	/// back to waiting for input.
	/// </summary>
	public IEnumerator BuyTool(int tNum, int tier)
	{
        if (pS.BuyPowerOp(tNum, tier))
        {

            if (tier == 0)
            {
                powerOpOwned[tNum]++;
            }
            else if (tier == 1)
            {
                powerOpOwned[tNum] += 3;
            }
            else if (tier == 2)
            {
                powerOpOwned[tNum] += 7;
            }
            else {
                Debug.Log("Invalid tier requested to be bought for " + powerOpName[tNum]);
            }
            PlayerPrefsX.SetIntArray("powerOpOwned", powerOpOwned);
            toolPurchaseState = ToolPurchaseExit;
        }
        else
        {
            StoreManager stM = (StoreManager)FindObjectOfType(typeof(StoreManager));
            yield return StartCoroutine(stM.GetMoreCoins());
            toolPurchaseState = WaitingForInput;
        }
        yield break;
	}
	
	
	/// <summary>
	/// Lets the player tap any square, then gives every open, uncaptured square a new random value
	/// with a staggered animation. Leaving the waiting state first (through KillPowerOp) ends it
	/// without using the op.
	/// </summary>
	public IEnumerator DoShuffle()
	{
		// Sized for every square on the board, so the list of changed squares cannot overflow.
		int[] changedSquaresX = new int[lM.levelWidth * lM.levelHeight];
		int[] changedSquaresY = new int[lM.levelWidth * lM.levelHeight];
		int numSquaresChanged = 0;
		
		status = WaitingForChosenSquare;
		DisplayInstruction(Shuffle);
		lD.HighlightUncapturedSquares(shuffleHighlight);
		chosenX = chosenY = -1;
		
		while ((chosenX == -1) && (status == WaitingForChosenSquare))
		{
			yield return null;
		}
        // The press sound plays only when a square was tapped and not when the wait ended through
        // a status change.
        if (status == WaitingForChosenSquare)
        {
            sM.PlayEffect((int)SoundManager.SoundFx.BoosterPress);
        }
		RemoveInstruction();
		lD.UnhighlightUncapturedSquares();
		if (status != WaitingForChosenSquare)
			yield break;


		if((lM.timer > 0) && lP.timerStarted)
		{
			lP.PauseTimer();
		}
        sM.PlayEffect((int)SoundManager.SoundFx.ShuffleOp);
        status = On;
		lP.usedPowerOp = true;

		// For challenge types 0 and 4 whose first challenge number is above 9, only squares with
		// values below 10 are reshuffled. Every other case takes all open, uncaptured squares.
		if((lM.challengeType == 0) || (lM.challengeType == 4))
		{
			if(lM.challengeNum[0,0] > 9)
			{
				for (int x = 0; x < lM.levelWidth; x++) {
					for (int y = 0; y < lM.levelHeight; y++) {
						if ((lM.levelMap [x, y] >= 0) && (!lM.levelDone [x, y]) && (lM.GetValue (x, y) < 10)) {
							changedSquaresX[numSquaresChanged] = x;
							changedSquaresY[numSquaresChanged] = y;
							numSquaresChanged++;
						}
					}
				}
			}
			else
			{
				for (int x = 0; x < lM.levelWidth; x++) {
					for (int y = 0; y < lM.levelHeight; y++) {
						if ((lM.levelMap [x, y] >= 0) && (!lM.levelDone [x, y])) {
							changedSquaresX[numSquaresChanged] = x;
							changedSquaresY[numSquaresChanged] = y;
							numSquaresChanged++;
						}
					}
				}
			}
		}
		else
		{
			for (int x = 0; x < lM.levelWidth; x++) {
				for (int y = 0; y < lM.levelHeight; y++) {
					if ((lM.levelMap [x, y] >= 0) && (!lM.levelDone [x, y])) {
						changedSquaresX[numSquaresChanged] = x;
						changedSquaresY[numSquaresChanged] = y;
						numSquaresChanged++;
					}
				}
			}
		}
		// All chosen squares shrink their values to zero together over 0.5 s. Values are replaced
		// while the numbers are invisible, then they grow back with a random 0.1 to 1 s delay
		// each.
		for(int n = 0; n < numSquaresChanged; n++)
		{
			ChangeSquareToPowerOp(changedSquaresX[n], changedSquaresY[n]);
			LeanTween.scale(lD.valueDisplayObject[changedSquaresX[n],changedSquaresY[n]], Vector3.zero, 0.5f);
		}
		yield return new WaitForSeconds (0.5f);
		for(int n = 0; n < numSquaresChanged; n++)
		{
			SetRandomValue(changedSquaresX[n], changedSquaresY[n]);
			lD.SetValue (changedSquaresX[n], changedSquaresY[n]);
		}
		for(int n = 0; n < numSquaresChanged; n++)
		{
			float randTime = UnityEngine.Random.Range (0.1f, 1f);
			LeanTween.scale (lD.valueDisplayObject[changedSquaresX[n], changedSquaresY[n]], lD.valueScale, randTime);
			iTween.PunchScale (lD.valueDisplayObject[changedSquaresX[n], changedSquaresY[n]], iTween.Hash ("x", lD.valueScale.x*1.25f, "y", lD.valueScale.y*1.25f, "Time", 1f, "delay", randTime));
		}
		yield return new WaitForSeconds (0.75f);
		for(int n = 0; n < numSquaresChanged; n++)
		{
			LeanTween.alpha(lD.squareDisplayObject[changedSquaresX[n],changedSquaresY[n]],0f, 0.15f);
		}
		yield return new WaitForSeconds (0.15f);
		for(int n = 0; n < numSquaresChanged; n++)
		{
			ChangeSquareToNormal(changedSquaresX[n], changedSquaresY[n]);
		}
		// Column 1 of powerOpInfo for the active op is its remaining count on this level. Column 0
		// is the op number that PowerOpFinished charges.
		lM.powerOpInfo[lP.currentPowerOp, 1]--;
		PowerOpFinished();
	}
	
	
	/// <summary>
	/// Waits for a tap on an open, uncaptured square, with other taps ignored. It then clears that
	/// square by making a single-number move with value -1.
	/// </summary>
	public IEnumerator DoSnipe()
	{
		bool chosenValidNumber = false;
		
		status = WaitingForChosenSquare;
		DisplayInstruction(Snipe);
		lD.HighlightUncapturedSquares(snipeHighlight);
		chosenX = chosenY = -1;
		
		while (!chosenValidNumber && (status == WaitingForChosenSquare))
		{
			if ((chosenX != -1) && (lM.levelMap[chosenX, chosenY] >= 0) && (!lM.levelDone[chosenX, chosenY]))
			{
				chosenValidNumber = true;
                sM.PlayEffect((int)SoundManager.SoundFx.BoosterPress);
			}
			yield return null;
		}
		RemoveInstruction();
		lD.UnhighlightUncapturedSquares();
		if (status != WaitingForChosenSquare)
			yield break;

		if((lM.timer > 0) && lP.timerStarted)
		{
			lP.PauseTimer();
		}
        sM.PlayEffect((int)SoundManager.SoundFx.GenPowerUp);
		status = On;
		lP.usedPowerOp = true;
		ChangeSquareToPowerOp(chosenX, chosenY);
		LeanTween.scale(lD.valueDisplayObject[chosenX, chosenY], Vector3.zero, 0.5f);
		yield return new WaitForSeconds (0.5f);
		ChangeSquareToNormal(chosenX, chosenY);
		yield return StartCoroutine(lP.MakeMoveSingleNumber(chosenX, chosenY, -1));
		lM.powerOpInfo[lP.currentPowerOp, 1]--;
		PowerOpFinished();
	}
	
    /// <summary>
    /// Like DoSnipe, but squares showing 99 are refused and the move writes the value plus one, for
    /// example 7 becomes 8, so the highest result is 99.
    /// </summary>
    public IEnumerator DoPlus1()
    {
        bool chosenValidNumber = false;

        status = WaitingForChosenSquare;
        DisplayInstruction(Plus1);
        lD.HighlightUncapturedSquares(plus1Highlight);
        chosenX = chosenY = -1;

        while (!chosenValidNumber && (status == WaitingForChosenSquare))
        {
            if (chosenX != -1)
            {
                Debug.Log("chosenX " + chosenX + "  chosenY " + chosenY);
                if ((lM.levelMap[chosenX, chosenY] >= 0) && (!lM.levelDone[chosenX, chosenY]) && (lM.GetValue(chosenX, chosenY) != 99))
                {
                    chosenValidNumber = true;
                    sM.PlayEffect((int)SoundManager.SoundFx.BoosterPress);
                }
            }
            yield return null;
        }
        RemoveInstruction();
        lD.UnhighlightUncapturedSquares();
        if (status != WaitingForChosenSquare)
            yield break;

        if ((lM.timer > 0) && lP.timerStarted)
        {
            lP.PauseTimer();
        }
        sM.PlayEffect((int)SoundManager.SoundFx.GenPowerUp);
        status = On;
        lP.usedPowerOp = true;
        ChangeSquareToPowerOp(chosenX, chosenY);
        LeanTween.scale(lD.valueDisplayObject[chosenX, chosenY], Vector3.zero, 1f);
        yield return new WaitForSeconds(1f);
        ChangeSquareToNormal(chosenX, chosenY);
        yield return StartCoroutine(lP.MakeMoveSingleNumber(chosenX, chosenY, lM.GetValue(chosenX,chosenY)+1));
        lM.powerOpInfo[lP.currentPowerOp, 1]--;
        PowerOpFinished();
    }

	/// <summary>
	/// Only squares with a target in at least one of their three target slots can be spun. The
	/// square is enlarged twice over and pushed 0.5 back in z, and the value is then cycled ten
	/// times by the NextSpin tween chain. After that the square is restored and spinResult is
	/// played as a single-number move.
	/// </summary>
	public IEnumerator DoSpin()
	{
		bool chosenValidNumber = false;
		
		status = WaitingForChosenSquare;
		DisplayInstruction(Spin);
		lD.HighlightCapturableSquares(spinHighlight);
		chosenX = chosenY = -1;
		
		while (!chosenValidNumber && (status == WaitingForChosenSquare))
		{
			if ((chosenX != -1) && (lM.levelMap[chosenX, chosenY] >= 0) && (!lM.levelDone[chosenX, chosenY]) && ((lM.levelTarget[chosenX, chosenY, 0] != -1) || (lM.levelTarget[chosenX, chosenY, 1] != -1) || (lM.levelTarget[chosenX, chosenY, 2] != -1)))
			{
				chosenValidNumber = true;
				sM.PlayEffect((int)SoundManager.SoundFx.BoosterPress);
			}
			yield return null;
		}
		RemoveInstruction();
		lD.UnhighlightCapturableSquares();
		if (status != WaitingForChosenSquare)
			yield break;
		
		// Unlike the other ops, status is set to On before the timer check. Only the order of the
		// two steps differs.
		status = On;
		if((lM.timer > 0) && lP.timerStarted)
		{
			lP.PauseTimer();
		}

		lP.usedPowerOp = true;
		Vector3 origSquarePos = lD.squareDisplayObject[chosenX, chosenY].transform.position;
		lD.squareDisplayObject[chosenX, chosenY].transform.position = new Vector3(origSquarePos.x, origSquarePos.y, origSquarePos.z + 0.5f);
		lD.squareDisplayObject[chosenX, chosenY].GetComponent<Renderer>().material.mainTexture = luckySpinSquare;
		lD.squareDisplayObject[chosenX, chosenY].transform.localScale *= 2;
		Vector3 origValuePos = lD.valueDisplayObject[chosenX, chosenY].transform.position;
		Vector3 newPos = origValuePos;
		newPos.z = origSquarePos.z + 0.5f;
		lD.valueDisplayObject[chosenX, chosenY].transform.position = newPos;
		lD.squareDisplayObject[chosenX, chosenY].GetComponent<Renderer>().enabled = true;
		lD.squareMustBeRendered[chosenX, chosenY] = true;

        numSpins = 10;
		spinSpeed = .35f;
        sM.PlayEffect((int)SoundManager.SoundFx.PowerOpSpin);
		// The first tween slides the value 0.75 square widths left. NextSpin then runs on each
		// completion and chains itself until numSpins reaches 0.
		LeanTween.moveX(lD.valueDisplayObject[chosenX, chosenY], newPos.x - lD.squareWidth*.75f, spinSpeed).setEase(LeanTweenType.easeInQuad).setOnComplete(NextSpin);
		// Polls the counter that NextSpin lowers. The loop ends when the last spin starts, not
		// when its final tween ends.
		while (numSpins > 0)
		{
			yield return null;
		}
		// Restores the square's normal texture from the map code: 1 uses squareToCollect, 2 uses
		// squareTarget, and anything else uses squareEmpty.
		if(lM.levelMap[chosenX,chosenY] == 1)
		{
			lD.squareDisplayObject[chosenX,chosenY].GetComponent<Renderer>().material.mainTexture = lD.squareToCollect;
		}
		else if(lM.levelMap[chosenX,chosenY] == 2)
		{
			lD.squareDisplayObject[chosenX,chosenY].GetComponent<Renderer>().material.mainTexture = lD.squareTarget;
		}
		else
		{
			lD.squareDisplayObject[chosenX,chosenY].GetComponent<Renderer>().material.mainTexture = lD.squareEmpty;
		}
		lD.squareDisplayObject[chosenX, chosenY].transform.localScale /= 2;


		lD.valueDisplayObject[chosenX, chosenY].transform.position = origValuePos;
		lD.squareDisplayObject[chosenX, chosenY].transform.position = origSquarePos;
		yield return StartCoroutine(lP.MakeMoveSingleNumber(chosenX, chosenY, spinResult));
		lD.squareMustBeRendered[chosenX, chosenY] = false;
		hL.DisableRenderer(chosenX, chosenY);
		lM.powerOpInfo[lP.currentPowerOp, 1]--;
		PowerOpFinished();
	}


	/// <summary>
	/// Tween callback for each spin. It lowers numSpins and shortens the tween by 0.03 s, so ten
	/// spins run from 0.32 down to 0.05 s. It then picks the number to show, jumps the value 1.25
	/// square widths right, and slides it back.
	/// </summary>
	private void NextSpin()
	{
		int digits, newDigit, randLocation;
		Vector3 origPos;
		int[] validSpinNumbers = new int[3];
		numSpins--;
		spinSpeed -= 0.03f;
        sM.PlayEffect((int)SoundManager.SoundFx.PowerOpSpin);
		// The last spin succeeds when Random.Range(0, 10) gives 0 to 6, which is 7 out of 10.
		// Every spin counts as successful while the tutorial runs.
		if(((numSpins == 0) && (UnityEngine.Random.Range (0, 10) < 7)) || ((Tutorial)FindObjectOfType(typeof(Tutorial))).tutorialIsRunning)
		{
			Debug.Log("Successful spin");
			
			// For challenge types 4 and 0, a target digit is offered if it is not a challenge
			// digit, or if its challenge count is not yet met (doneNum below challengeNum[...,1]).
			if((lM.challengeType == 4) || (lM.challengeType == 0))
			{
				int numValidNumbers = 0;
				for(int n = 0; n < 3; n++)
				{
					newDigit = lM.levelTarget[chosenX, chosenY, n];
					if(newDigit != -1)
					{
						int found = 0;
						for(found = 0; found < 3; found++)
						{
							if(lM.challengeNum[found, 0] == newDigit)
								break;
						}
						if(found == 3)
						{
							validSpinNumbers[numValidNumbers] = newDigit;
							numValidNumbers++;
						}
						else
						{
							if(lP.doneNum[found] < lM.challengeNum[found, 1])
							{
								validSpinNumbers[numValidNumbers] = newDigit;
								numValidNumbers++;
							}						
						}
					}
				}
				// If every target digit is already satisfied, fall back to all three target slots;
				// the do/while below then rerolls past any -1 slot; DoSpin only takes a square with
				// a target, so it ends.
				if(numValidNumbers == 0)
				{
					numValidNumbers = 3;
					validSpinNumbers[0] = lM.levelTarget[chosenX, chosenY, 0];
					validSpinNumbers[1] = lM.levelTarget[chosenX, chosenY, 1];
					validSpinNumbers[2] = lM.levelTarget[chosenX, chosenY, 2];
				}
				do
				{
					spinResult = validSpinNumbers[UnityEngine.Random.Range (0, numValidNumbers)];
				} while(spinResult == -1);
			}
			else
			{
				// Other challenge types pick at random among the first `digits` target slots,
				// where `digits` is the number of slots not set to -1.
				digits = 0;
				for(int n = 0; n < 3; n++)
				{
					if(lM.levelTarget[chosenX, chosenY, n] != -1)
					{
						digits++;
					}
				}
				randLocation = UnityEngine.Random.Range (0, digits);
				spinResult = lM.levelTarget[chosenX, chosenY, randLocation];
			}
		}
		else
		{
			// A failed or intermediate spin shows a random non-target value. SetRandomValue also
			// writes it into lM.levelValue.
			spinResult = SetRandomValue(chosenX, chosenY);
		}
        lD.valueDisplayObject[chosenX, chosenY].GetComponent<TextMesh>().text = spinResult + "";
		origPos = lD.valueDisplayObject[chosenX, chosenY].transform.position;
		lD.valueDisplayObject[chosenX, chosenY].transform.position = new Vector3(origPos.x + 1.25f*lD.squareWidth, origPos.y, origPos.z);
		
		if(numSpins == 0)
		{
			LeanTween.moveX(lD.valueDisplayObject[chosenX, chosenY], lD.squareDisplayObject[chosenX, chosenY].transform.position.x, spinSpeed).setEase(LeanTweenType.easeOutBack);
		}
		else
		{
			LeanTween.moveX(lD.valueDisplayObject[chosenX, chosenY], origPos.x, spinSpeed).setEase(LeanTweenType.linear).setOnComplete(NextSpin);
		}
	}


	/// <summary>
	/// Covers a square with the active op's icon at 0.75 alpha. squareMustBeRendered keeps the
	/// square drawn until ChangeSquareToNormal clears it.
	/// </summary>
	private void ChangeSquareToPowerOp(int x, int y)
	{
		lD.squareDisplayObject[x, y].GetComponent<Renderer>().enabled = true;
		lD.squareMustBeRendered[x, y] = true;
		lD.squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = powerOpIcon[lM.powerOpInfo[lP.currentPowerOp, 0], 0];
		LeanTween.alpha(lD.squareDisplayObject[x,y], 0.75f, 0.1f);
	}

	/// <summary>
	/// Reverses ChangeSquareToPowerOp: clears the render flag, turns off the highlighter, redraws
	/// the square from level data and fades it back to full alpha.
	/// </summary>
	private void ChangeSquareToNormal(int x, int y)
	{
		lD.squareMustBeRendered[x, y] = false;
		hL.DisableRenderer(x, y);
		lD.SetSquare (x, y);
		LeanTween.alpha(lD.squareDisplayObject[x,y], 1f, 0.5f);
	}
	
	/// <summary>
	/// Rerolls every open, uncaptured square that shows the same value as the tapped one, including
	/// the tapped square. The scan waits 0.2 s per match, so the animation grows with the number of
	/// matches.
	/// </summary>
	public IEnumerator DoNuke()
	{
		bool chosenValidNumber = false;
		status = WaitingForChosenSquare;
        DisplayInstruction(Nuke);
        lD.HighlightUncapturedSquares(nukeHighlight);
		chosenX = chosenY = -1;
		
		while (!chosenValidNumber && (status == WaitingForChosenSquare))
		{
			if ((chosenX != -1) && (lM.levelMap [chosenX, chosenY] >= 0) && (!lM.levelDone [chosenX, chosenY])) {
				chosenValidNumber = true;
                sM.PlayEffect((int)SoundManager.SoundFx.BoosterPress);
			}
			yield return null;
		}
		RemoveInstruction();
		lD.UnhighlightUncapturedSquares();
		if (status != WaitingForChosenSquare)
			yield break;

		status = On;
		if((lM.timer > 0) && lP.timerStarted)
		{
			lP.PauseTimer();
		}
		lP.usedPowerOp = true;

		bool[,] isNukeNumber = new bool[lM.levelWidth, lM.levelHeight];
		int nukeNumber = lM.GetValue (chosenX, chosenY);
        // Passed as a second argument to PlayEffect and raised by one for each match, starting at
        // -5.
        int note = -5;
		for (int x = 0; x < lM.levelWidth; x++) {
			for (int y = 0; y < lM.levelHeight; y++) {
				if ((lM.levelMap [x, y] >= 0) && (!lM.levelDone [x, y]) && (lM.GetValue (x, y) == nukeNumber)) {
					sM.PlayEffect((int)SoundManager.SoundFx.GenPowerUp, note++);
					ChangeSquareToPowerOp (x, y);
					LeanTween.scale (lD.valueDisplayObject [x, y], Vector3.zero, 0.4f);
					isNukeNumber[x, y] = true;
					yield return new WaitForSeconds (0.2f);
				}
				else {
					isNukeNumber[x, y] = false;
				}
			}
		}
		yield return new WaitForSeconds (0.4f);
		for (int x = 0; x < lM.levelWidth; x++) {
			for (int y = 0; y < lM.levelHeight; y++) {
				if (isNukeNumber[x, y]) {
					SetRandomValue (x, y);
					lD.SetValue (x, y);
				}
			}
		}
		for (int x = 0; x < lM.levelWidth; x++) {
			for (int y = 0; y < lM.levelHeight; y++) {
				if (isNukeNumber[x, y]) {
					ChangeSquareToNormal (x, y);
				}
			}
		}
		for (int x = 0; x < lM.levelWidth; x++) {
			for (int y = 0; y < lM.levelHeight; y++) {
				if (isNukeNumber[x, y]) {
					LeanTween.scale(lD.valueDisplayObject [x, y], lD.valueScale, 0.5f).setEase(LeanTweenType.easeOutBack);
					iTween.PunchScale(lD.valueDisplayObject [x, y], iTween.Hash ("x", lD.valueScale.x*1.25f, "y", lD.valueScale.y*1.25f, "Time", 1, "delay", 0.5f));
					yield return new WaitForSeconds (0.1f);
                    sM.PlayEffect((int)SoundManager.SoundFx.NukeClear, 5);
				}
			}
		}
		yield return new WaitForSeconds (0.5f);
		lM.powerOpInfo[lP.currentPowerOp, 1]--;
		PowerOpFinished();
	}
	
	/// <summary>
	/// Any tap starts it; the square picked is not used. Two rounds of popping animation follow,
	/// and each round stamps a ×2 multiplier on a random open, uncaptured square that does not
	/// already have one.
	/// </summary>
	public IEnumerator DoMultiplier()
	{
		status = WaitingForChosenSquare;
		chosenX = -1;
		DisplayInstruction(Multiplier);
		
		while ((chosenX == -1) && (status == WaitingForChosenSquare))
		{
			yield return null;
		}
		RemoveInstruction();
		if (status != WaitingForChosenSquare)
			yield break;

		status = On;
		if((lM.timer > 0) && lP.timerStarted)
		{
			lP.PauseTimer();
		}
        sM.PlayEffect((int)SoundManager.SoundFx.BoosterPress);
        lP.usedPowerOp = true;
		for(int m = 0; m < 2; m++)
		{
			if(m == 0)
			{
				yield return StartCoroutine(PopSquares (15));
			}
			else
			{
				yield return StartCoroutine(PopSquares (10));
			}
			int x, y;
			// Keeps drawing random squares until it finds an open, uncaptured square whose
			// multiplier is 1 or less.
			do
			{
				x = UnityEngine.Random.Range(0, lM.levelWidth);
				y = UnityEngine.Random.Range(0, lM.levelHeight);
			} while((lM.levelMap[x,y] < 0) || lM.levelDone[x,y] || (lM.GetMultiplier(x,y) > 1));
			
			lM.SetMultiplier (x, y, 2);
			lD.SetValue(x, y);
                sM.PlayEffect(SoundManager.Stamp,5);
			lP.PunchSquare(x, y);
			yield return new WaitForSeconds (0.4f);
		}
		lM.powerOpInfo[lP.currentPowerOp, 1]--;
		PowerOpFinished();
	}
	
	/// <summary>
	/// Only shows the instruction and waits. Swapping and leaving WaitingToSwap happen in outside
	/// code, and no count is decremented here.
	/// </summary>
	public IEnumerator DoSwap()
	{
		status = WaitingToSwap;
        DisplayInstruction(Swap);
        while (status == WaitingToSwap)
		{
			yield return null;
		}
		RemoveInstruction();
	}
	
	
	
	/// <summary>
	/// Plays numTimes random pops over the board. Picks that land on a closed or captured square
	/// are skipped, not redrawn, so fewer pops can play. Each pop sets z 0.05 lower than the
	/// previous one, and afterwards every open, uncaptured square is returned to the LevelDisplayer
	/// depths.
	/// </summary>
	private IEnumerator PopSquares(int numTimes)
	{

		float newSquareZ = LevelDisplayer.squareDepth;
		float newValueZ = LevelDisplayer.valueDepth;
		for (int n = 0; n < numTimes; n++)
		{
			int x = UnityEngine.Random.Range(0, lM.levelWidth);
			int y = UnityEngine.Random.Range(0, lM.levelHeight);
			
			if ((lM.levelMap[x,y] >= 0) && (!lM.levelDone[x,y]))
			{
				newSquareZ -= 0.05f;
				newValueZ -= 0.05f;
				Vector3 pos = lD.squareDisplayObject[x,y].transform.position;
				pos.z = newSquareZ;
				lD.squareDisplayObject[x,y].transform.position = pos;
				pos = lD.valueDisplayObject[x,y].transform.position;
				pos.z = newValueZ;
				lD.valueDisplayObject[x,y].transform.position= pos;
				lD.squareDisplayObject[x, y].GetComponent<Renderer>().enabled = true;
				lD.squareMustBeRendered[x, y] = true;
				lD.squareDisplayObject[x,y].GetComponent<Renderer>().material.mainTexture = powerOpIcon[Multiplier,0];
                sM.PlayEffect((int)SoundManager.SoundFx.Pop, 1, -1f);
				lP.PunchSquare(x, y);
				yield return new WaitForSeconds (0.15f);
				lD.squareMustBeRendered[x, y] = false;
				hL.DisableRenderer(x, y);
				lD.SetSquare (x, y);
			}
			
		}
		for(int x = 0; x < lM.levelWidth; x++)
		{
			for(int y = 0; y < lM.levelHeight; y++)
			{
				if ((lM.levelMap[x,y] >= 0) && (!lM.levelDone[x,y]))
				{
					Vector3 pos = lD.squareDisplayObject[x,y].transform.position;
					pos.z = LevelDisplayer.squareDepth;
					lD.squareDisplayObject[x,y].transform.position = pos;
					pos = lD.valueDisplayObject[x,y].transform.position;
					pos.z = LevelDisplayer.valueDepth;
					lD.valueDisplayObject[x,y].transform.position= pos;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Draws 0–9 until the value differs from target slots 0 and 1 and from the current value, and
	/// is allowed by lM.allowedValues. It writes the value and returns it.
	/// </summary>
	private int SetRandomValue(int x, int y)
	{
		int origValue = lM.GetValue (x, y);
		int origMult = lM.GetMultiplier (x, y);
		int newValue;
		do {
			newValue = UnityEngine.Random.Range (0, 10);
		} while ((newValue == lM.levelTarget [x, y, 0]) || (newValue == lM.levelTarget [x, y, 1]) || (newValue == origValue) || (!lM.allowedValues [newValue]));
		lM.levelValue [x, y] = newValue;
		// A multiplier above 1 is set again after the raw write, so the square keeps its
		// multiplier.
		if (origMult > 1) {
			lM.SetMultiplier (x, y, origMult);
		}
		return newValue;
	}
   
	private void InstructionOn()
	{
		instructionOn = true;
	}

	private void InstructionOff()
	{
		instructionOn = false;
	}

	/// <summary>
	/// Slides the instruction card up into the strip below the board. Nothing is shown while the
	/// tutorial runs.
	/// </summary>
	private void DisplayInstruction(int pNum)
	{
        if (((Tutorial)FindObjectOfType(typeof(Tutorial))).tutorialIsRunning)
            return;

		// Cancels any running RemoveInstruction tweens so their slide and InstructionOff callback
		// cannot override this display.
		LeanTween.cancel(instructionDisplayObject);

		TextMesh textMesh;
        TextManager tM = (TextManager)FindObjectOfType(typeof(TextManager));
		float boardBottom = lD.gridTopLeft.y - lD.gridHeight - wC.worldBottomLeft.y;
		float instructionHeight;
		
		
		// The height is the smaller of a fifth of the screen and 85% of the strip below the board.
		// For example, with worldHeight 10 and boardBottom 3: 2.55 > 2, so the height is 2.
		if((boardBottom * 0.85f) > (wC.worldHeight/5))
		{
			instructionHeight = wC.worldHeight/5;
		}
		else
		{
			instructionHeight = boardBottom * 0.85f;
		}
		tM.ScaleGameObjectToHeight(instructionDisplayObject, instructionHeight);
		// If scaling to that height makes the card wider than 80% of the screen, it is scaled to
		// that width instead.
		if(instructionDisplayObject.transform.localScale.x > wC.worldWidth * 0.8f)
		{
			tM.ScaleGameObjectToWidth(instructionDisplayObject, wC.worldWidth * 0.8f);
		}
		instructionDisplayObject.transform.position = new Vector3 (0, -wC.worldHeight, -7);
				



		textMesh = instructionDisplayObject.transform.FindChild("Message").GetComponent<TextMesh>();
		if(pNum == Swap)
		{
			textMesh.text = "Swipe any 2 numbers\nto swap them";
		}
		else if(pNum == Snipe)
		{
			textMesh.text = "Tap a square to\nremove its number";
		}
		else if(pNum == Nuke)
		{
			textMesh.text = "Choose which number\nto change";
		}
		else if(pNum == Multiplier)
		{
			textMesh.text = "Tap any square\nto get Multipliers";
		}
		else if(pNum == Shuffle)
		{
			textMesh.text = "Tap any square\nfor all new numbers";
		}
		else if(pNum == Plus1)
		{
			textMesh.text = "Choose which number\nto ADD 1 to";
		}
		else
		{
			textMesh.text = "Tap number for a\nlucky spin";
		}
		instructionDisplayObject.transform.FindChild("Icon").GetComponent<Renderer>().material.mainTexture = powerOpIcon[pNum, 0];
		instructionDisplayObject.transform.FindChild("Title").GetComponent<TextMesh>().text = powerOpName[pNum];
		// Lands at the middle of the strip below the board. instructionOn becomes true only once
		// the slide completes.
		LeanTween.moveLocalY(instructionDisplayObject, wC.worldBottomLeft.y + boardBottom/2, 0.25f).setEase(LeanTweenType.easeOutQuad).setOnComplete(InstructionOn);
	}

	private void RemoveInstruction()
	{
		LeanTween.cancel(instructionDisplayObject);
		LeanTween.moveY(instructionDisplayObject, wC.worldBottomLeft.y - wC.worldHeight/2, 0.25f).setEase(LeanTweenType.easeInQuad);
		// After the 0.25 s slide-down the card is moved to z -101 and instructionOn is cleared.
		LeanTween.moveZ(instructionDisplayObject, -101, 0.1f).setDelay(0.25f).setOnComplete(InstructionOff);
	}

	
    /// <summary>
    /// Ends a power-op. Only when currentLevel is below 300000 and is neither 100000 nor 200000
    /// does it log an analytics event and use up one owned copy, which is saved. It then gives
    /// control back to the operators, marks the last move as not valid, refreshes the redo display,
    /// resumes the timer and sets status to Off.
    /// </summary>
    public void PowerOpFinished()
	{
		int pNum = lM.powerOpInfo [lP.currentPowerOp, 0];

		if ((nG.currentLevel < 300000) && (nG.currentLevel != 100000) && (nG.currentLevel != 200000))
		{
            Dictionary<string, object> eventParams2 = new Dictionary<string, object>();
			eventParams2.Add("Name", powerOpName[pNum]);
			UnityEngine.Analytics.Analytics.CustomEvent ("powerOpUSed", eventParams2);
			powerOpOwned [pNum] -= 1;
			PlayerPrefsX.SetIntArray ("powerOpOwned", powerOpOwned);
		}
		
		ReturnControlToOperators ();
		lP.lastMoveValid = false;
		lD.UpdateRedo();
		
		// Swap is excluded because DoSwap never pauses the timer.
		if ((pNum != Swap) && (lM.timer > 0) && lP.timerStarted) {
			Debug.Log ("called resumer timer");
            lP.ResumeTimer();
        }

        status = Off;
	}

    /// <summary>
    /// Selects the default operator. If there is none, it selects the default power-op and sets
    /// currentOperator to 4.
    /// </summary>
    public void ReturnControlToOperators()
    {
        lP.currentOperator = lM.FindDefaultActiveOperator(None);
        lP.currentPowerOp = None;
        if (lP.currentOperator != None)
        {
            lD.UpdateSelectedOperatorDisplay(lP.currentOperator);
        }
        else
        {
            lP.currentPowerOp = lM.FindDefaultActivePowerOp();
            if(lP.currentPowerOp != None)
            {
                lP.currentOperator = 4;
            }
        }
        lD.UpdatePowerOps();
    }
    
    /// <summary>
    /// Cancels whatever op is active. Setting status to Off ends the waiting loops in the Do*
    /// coroutines, which then return without using the op. It does nothing when already Off.
    /// </summary>
    public void KillPowerOp()
    {
        if (status == Off)
            return;
        
        status = Off;
        ReturnControlToOperators();
		if((lM.timer > 0) && lP.timerStarted)
		{
            lP.ResumeTimer();
		}
    }

    /// <summary>
    /// Returns the still-locked op whose unlock level equals levNum, or -1. For example, levNum 8
    /// gives Plus1 while it is locked. A levNum of zero or less always gives -1.
    /// </summary>
    public int PowerOpToUnlock(int levNum)
    {
        if(levNum <= 0)
        {
            return -1;
        }
        for(int n = 0; n < NumPowerOps; n++)
        {
            if((levelUnlocks[n] == levNum) && powerOpLocked[n])
            {
                return n;
            }
        }
        return -1;
    }

    /// <summary>
    /// Announces the unlock and waits for the player to answer. It then saves the op as unlocked
    /// and runs that op's tutorial.
    /// </summary>
    public IEnumerator UnlockPowerOp(int pNum)
    {
        Messenger m = new Messenger();
		m.Alert("NEW HELPER", "CONGRATULATIONS!\n\nYou have unlocked\n\n<size=85>'" + powerOpName[pNum] + "'</size>", powerOpIcon[pNum, 0]);
		while (m.response == 0)
		{
			yield return null;
		}
        sE.LightenScreen();
        powerOpLocked[pNum] = false;
        PlayerPrefsX.SetBoolArray("powerOpLocked", powerOpLocked);
		yield return StartCoroutine(((Tutorial)FindObjectOfType(typeof(Tutorial))).RunTutorialForPowerOp(pNum));
    }
}
