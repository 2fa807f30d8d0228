/*
 * Runs a coin store screen with a scrolling list of coin packs, a separate coin box, cloud-driven
 * sale prices and purchases. Start builds six list rows and six coin-box tiers from rC.coinTier
 * entries 3 to 8, pairs them with purchase codes, and restores saved sale prices and the
 * popular-pack index. RefreshCloudData, once the stored update time has passed and a probe request
 * succeeds, reads sale prices and the popular index from a Firebase tree through GetCloudData, and
 * saves them to PlayerPrefs. GetCloudData waits on fetch callbacks through the shared
 * cloudRetrievalState field. DisplayStore and DisplayBuyCoins first need a price for every pack
 * from pU, then lay out and slide in their view; Update drives dragging, tapping and inertial
 * scrolling of the list, and BuyItem runs a purchase and hands the coins to rC.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FirebaseCSharp;
using UnityEngine;

public class StoreManager : MonoBehaviour {
    
    /// <summary>
    /// Both counts are 6; row arrays are sized by NumItems and price arrays by NumCoinPacks, and
    /// loops such as BuildStore's mix the two, so they must stay equal.
    /// </summary>
    private const int NumCoinPacks = 6;
    private const int NumItems = 6;
    /// <summary>
    /// Status codes kept in itemStatus; UpdateStorePage picks each row's look and button behaviour
    /// from them.
    /// </summary>
    private const int UnAvailable = 0;
    private const int Available = 1;
    private const int Bought = 2;
    private NumbersGameMain nG;
    private PlayerStats pS;
    private WorldCoords wC;
    private TextManager tM;
    private ScreenEffects sE;
    private RewardClaimer rC;
    private CustomFreeplay cF;
    private Purchaser pU;
    private ChallengeManager cM;
    /// <summary>
    /// One row per pack. Rows are parented to scrollStore while the store is shown and detached
    /// again by UnParent.
    /// </summary>
    private GameObject[] storeItemDisplayObject;
    private GameObject storeItemPrefab;
    private Texture2D lightBackground;
    private Texture2D mostPopularTexture;
    private Texture2D bestValueTexture;
    private GameObject scrollHandle;
    private GameObject scrollStore;
    private float picX;
    /// <summary>
    /// Vertical offset set by BuildStore; DisplayStore derives both scroll limits from it.
    /// </summary>
    private float listY;
    /// <summary>
    /// Gates Update, and tells BuyItem whether a purchase came from the store list (true) or the
    /// coin box (false).
    /// </summary>
    private bool pageDisplayed;
    /// <summary>
    /// Coins in each pack, taken from rC.coinTier[3..8] in Start.
    /// </summary>
    private int[] contentCoinPacks;
    /// <summary>
    /// Store prices from pU, refreshed each time a view is displayed; shown on the buy buttons.
    /// </summary>
    private string[] cost;
    private string[] purchaseCode;
    private string[] saleCost;
    /// <summary>
    /// Per-row status, one of UnAvailable, Available or Bought.
    /// </summary>
    private int[] itemStatus;
    private string[] description;
    private string[] name;
    /// <summary>
    /// Row index that gets the Most Popular badge; -1 means no badge. It comes from PlayerPrefs or
    /// the cloud.
    /// </summary>
    public int popularItem;
    /// <summary>
    /// Earliest time RefreshCloudData will contact the cloud again; persisted as a string under
    /// "timeToUpdateStore".
    /// </summary>
    private DateTime timeToUpdate;
    private int saleVersion;
    /// <summary>
    /// Shared result flag for GetCloudData: 0 means no result yet, 1 means success with
    /// retrievedData set, and 2 means failure. The fetch handlers write it and the caller reads it
    /// after the wait.
    /// </summary>
    private int cloudRetrievalState;
    private DataSnapshot retrievedData;
    private bool canBeScrolled;
    private bool amScrolling;
    private bool amDragging;        
    private float lastDeltaTime;
    private float lastDeltaY;    
    private float scrollVelocity;
    private float timeTouchPhaseEnded;    
    /// <summary>
    /// storeMinY and storeMaxY clamp scrollStore's y; DisplayStore sets them and Update keeps
    /// storePos.y inside them.
    /// </summary>
    private float storeMaxY;
    private float storeMinY;
    /// <summary>
    /// Working position of the scrolling list; only its y changes during drags and inertia.
    /// </summary>
    private Vector3 storePos;    
    private float storeHeight;
    private float headerHeight;
    private float footerHeight;
    private float itemHeight;
    /// <summary>
    /// Length in seconds of the eased slow-down after a fling.
    /// </summary>
    private float inertiaDuration = 1f;    
    private GameObject coinBoxDisplayObject;
    /// <summary>
    /// The six "CoinTierN" children of the coin box, indexed like contentCoinPacks.
    /// </summary>
    private GameObject[] coinTier;

	/// <summary>
	/// Finds collaborators and creates all rows, arrays and holders. Every display, build and
	/// update method here indexes arrays made in this method, so it must run before them.
	/// </summary>
	void Start() 
    {
        pS = (PlayerStats)FindObjectOfType(typeof(PlayerStats));
        wC = (WorldCoords)FindObjectOfType(typeof(WorldCoords));
        tM = (TextManager)FindObjectOfType(typeof(TextManager));
        sE = (ScreenEffects)FindObjectOfType(typeof(ScreenEffects));
        rC = (RewardClaimer)FindObjectOfType(typeof(RewardClaimer));
        nG = (NumbersGameMain)FindObjectOfType(typeof(NumbersGameMain));
        cF = (CustomFreeplay)FindObjectOfType(typeof(CustomFreeplay));
        pU = (Purchaser)FindObjectOfType(typeof(Purchaser));
        cM = (ChallengeManager)FindObjectOfType(typeof(ChallengeManager));
 
        
        // Header and footer each take 10% of the world height; the visible list area is what lies
        // between them.
        headerHeight = wC.worldHeight * 0.1f;
        footerHeight = wC.worldHeight * 0.1f;
        lightBackground = ( Texture2D ) Resources.Load("STORE/ShopItemLightBackground", typeof(Texture2D));
        mostPopularTexture = ( Texture2D ) Resources.Load("STORE/MostPopular", typeof(Texture2D));
        bestValueTexture = ( Texture2D ) Resources.Load("STORE/BestValue", typeof(Texture2D));
        
        storeItemPrefab = ( GameObject ) Resources.Load("STORE/ShopItem", typeof(GameObject));
        // The prefab itself is scaled, so every row instantiated from it below gets the same
        // width.
        tM.ScaleGameObjectToWidth(storeItemPrefab, wC.worldWidth * 1.02f);
        
        // Two empty holders are parked at wC.hidden. scrollHandle carries the fixed header,
        // footer, title and background; scrollStore carries the rows and is the one moved when
        // scrolling.
        scrollHandle = new GameObject();
        scrollHandle.transform.position = wC.hidden;
        scrollStore = new GameObject();
        scrollStore.transform.position = wC.hidden;

        contentCoinPacks = new int[ NumCoinPacks ];
        // Pack i maps to rC.coinTier[i + 3], so pack 0 is tier 3 and pack 5 is tier 8.
        contentCoinPacks[0] = rC.coinTier[3];
        contentCoinPacks[1] = rC.coinTier[4];
        contentCoinPacks[2] = rC.coinTier[5];
        contentCoinPacks[3] = rC.coinTier[6];
        contentCoinPacks[4] = rC.coinTier[7];
        contentCoinPacks[5] = rC.coinTier[8];
        cost = new string[ NumCoinPacks ];
        saleCost = new string[ NumCoinPacks ];
        itemStatus = new int[ NumItems  ];
        purchaseCode = new string[ NumCoinPacks ];      
  
        purchaseCode[0] = Purchaser.snProductIDCoinPack0;
        purchaseCode[1] = Purchaser.snProductIDCoinPack1;
        purchaseCode[2] = Purchaser.snProductIDCoinPack2;
        purchaseCode[3] = Purchaser.snProductIDCoinPack3;
        purchaseCode[4] = Purchaser.snProductIDCoinPack4;
        purchaseCode[5] = Purchaser.snProductIDCoinPack5;
    
        // Every pack starts Available, so UpdateStorePage takes its priced branch for each row
        // unless itemStatus is changed.
        for (int i = 0; i < NumCoinPacks; i++)
        {
            itemStatus[i] = Available;
        }

        // GetSavedOrDefaultData, called later in Start, replaces this value with the saved index
        // or -1.
        popularItem = 1;        
        storeItemDisplayObject = new GameObject[ NumItems ];
        for (int i = 0; i < NumItems; i++)
        {
            // The "{0:#,###}" format adds group separators; for example, 12500 shows as "12,500".
            // A count of 0 yields an empty number string.
            storeItemDisplayObject[i] = (GameObject) Instantiate ( storeItemPrefab, wC.hidden, Quaternion.identity ); 
            storeItemDisplayObject[i].transform.FindChild("Image").GetComponent<Renderer>().material.mainTexture = rC.GetCoinImage(contentCoinPacks[i]); 
            storeItemDisplayObject[i].transform.FindChild("Description").GetComponent<TextMesh>().text = String.Format("{0:#,###}\n<size=40>coins</size>", contentCoinPacks[i]);
        }
        
        // Coin box
        coinBoxDisplayObject = (GameObject) Instantiate ( (GameObject) Resources.Load("STORE/CoinBox", typeof(GameObject)), wC.hidden, Quaternion.identity ); 
        tM.ScaleGameObjectToHeight(coinBoxDisplayObject, wC.worldHeight * 0.9f);
        coinTier = new GameObject[NumCoinPacks];
        for(int i =0; i < NumCoinPacks; i++)
        {
            // The coin-box prefab must contain children named CoinTier0 to CoinTier5. Each tier's
            // button is given its pack index here, because UpdateBuyCoinBox does not set it.
            coinTier[i] = coinBoxDisplayObject.transform.FindChild("CoinTier" + i).gameObject;
            coinTier[i].transform.FindChild("ButtonWide").GetComponent<BuyItem>().itemNum = i;
            coinTier[i].transform.FindChild("Description").GetComponent<TextMesh>().text = String.Format("{0:#,###}\n<size=40>coins</size>", contentCoinPacks[i]);
        }       
        
        // Restores the popular index and sale costs before any cloud refresh, so a view shown
        // offline still uses the last saved values.
        GetSavedOrDefaultData();
        // With no saved time, the default is "now", so the first RefreshCloudData fetches. If
        // parsing fails, timeToUpdate is left as DateTime.MinValue, which is also due.
        DateTime.TryParse(PlayerPrefs.GetString("timeToUpdateStore", DateTime.Now.ToString()), out timeToUpdate);

        // Shouldn't need to do this, but seems to be ignored if don't call as here:
        canBeScrolled = false;
        pageDisplayed = false;
    }

    /// <summary>
    /// Contacts the cloud only when timeToUpdate is due. A failed refresh leaves the time
    /// unchanged, so the next call tries again.
    /// </summary>
    public void RefreshCloudData() 
    {
        if (timeToUpdate <= DateTime.Now)
        {
            // The lambda runs when the probe request finishes; the cloud fetch starts only on
            // success.
            StartCoroutine(checkIntConnection((isConnected) =>
            {
                if (isConnected)
                {
                    Debug.Log("Connected");
                    StartCoroutine(GetStoreDataFromCloud());
                }
                else
                {
                    Debug.Log("Not connected so store data not loaded");
    
                }
            }));



        }
        else
        {
            Debug.Log( "Not time to update store data " + timeToUpdate.ToString() );
        }

    }

    IEnumerator checkIntConnection(Action<bool> action)
    {
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null)
        {
            action(false);
        }
        else
        {
            action(true);
        }
    }    

    /// <summary>
    /// Defaults when nothing is saved: popularItem is -1 (no badge), and saleCost gets String.Empty
    /// as its default value with NumCoinPacks as its length, so no sale tag is shown.
    /// </summary>
    private void GetSavedOrDefaultData () 
    {

        popularItem = PlayerPrefs.GetInt("popularItem", -1);
        saleCost = PlayerPrefsX.GetStringArray ("saleCost", String.Empty, NumCoinPacks);
    }

// === Get over the Internet ===
    
    IEnumerator GetStoreDataFromCloud () {
        
        // Stays true only if every fetch in this method succeeds; only then is the next update
        // pushed a day ahead.
        bool receivedData = true;
        

        Firebase fb = Firebase.CreateNew("store-backend.example", string.Empty);

//-------------- Get Sale Cost data -------------
        yield return StartCoroutine(GetCloudData(fb.Child("Store").Child("SaleItems").Child("Version1-2-0")));        
        
        if (cloudRetrievalState == 1)
        {
            saleVersion = PlayerPrefs.GetInt("saleVersion",0);
            // The raw JSON must be a plain integer; Int32.Parse throws on anything else, which
            // stops this coroutine.
            int latestVersion = Int32.Parse(retrievedData.RawJson);
            
            if (latestVersion != saleVersion)
            {
                // Only need to get the costs again if it has changed
                
                yield return StartCoroutine(GetCloudData(fb.Child("Store").Child("SaleItems")));       
    
                if (cloudRetrievalState == 1)
                {
    
                    Dictionary<string, object> data = retrievedData.Value<Dictionary<string, object>>();
                    
                    for (int i = 0; i < NumCoinPacks; i++)
                    {
                        // A missing key throws KeyNotFoundException. Values are kept as strings;
                        // an empty string hides that pack's sale tag.
                        saleCost[i] = data[i.ToString()].ToString();
                    }
                    
                    // The prices and the version are saved together, so the next run skips this
                    // fetch until the cloud version changes.
                    PlayerPrefsX.SetStringArray("saleCost", saleCost);
                    PlayerPrefs.SetInt("saleVersion", latestVersion);   
                    
                    Debug.Log( "Updated sales items" );

                }             
                else
                {
                    Debug.Log( "Tried and failed to updated Sales items" );
                    receivedData = false;
                }

            }
            else
            {
                Debug.Log( "Sale data has not chnaged" );
            }
            
        }
        else
        {
            receivedData = false;
        }
        
        
// ------------ Get popular item --------------        
        
        
        
        yield return StartCoroutine(GetCloudData(fb.Child("Store").Child("MostPopular")));       

        if (cloudRetrievalState == 1)
        {
            // For example, a raw value "3" puts the Most Popular badge on row 3. A value of 5
            // shows no popular badge, because row 5 already has Best Value.
            popularItem = Int32.Parse(retrievedData.RawJson);
            
            PlayerPrefs.SetInt("popularItem", popularItem);
            
            Debug.Log( "Setting popular item: " + popularItem.ToString() );
        }
        else
        {
            receivedData = false;           
            Debug.Log( "Tried and failed to update popular item" );

        }

        // DateTime.ToString output is parsed back with DateTime.TryParse in Start.
        if (receivedData==true)
        {
            timeToUpdate = DateTime.Now.AddDays(1);
            PlayerPrefs.SetString("timeToUpdateStore", timeToUpdate.ToString() );
            Debug.Log("Successfully updated store. Setting new time to update: " + timeToUpdate.ToString() );
        }

    } 
    
    /// <summary>
    /// Any fetch error marks the pending GetCloudData call as failed.
    /// </summary>
    void GetCloudDataFailHandler(Firebase sender, FirebaseError err)
    {
        Debug.Log("[ERR] Get from key: <" + sender.FullKey + ">,  " + err.Message + " (" + (int)err.Status + ")");
        cloudRetrievalState = 2;
    }
    /// <summary>
    /// A raw body of "null" is what arrives for an absent node; it is treated as failure so callers
    /// never parse it.
    /// </summary>
    void GetCloudDataOKHandler(Firebase sender, DataSnapshot snapshot)
    {
        Debug.Log("Get worked from key: " + sender.FullKey ); 
        if (snapshot.RawJson == "null")
        {
            Debug.Log("But FAIL as data was null");
            cloudRetrievalState = 2;
        }
        else
        {
            retrievedData = snapshot;
            cloudRetrievalState = 1;            
        }
    }    

    /// <summary>
    /// Subscribes both handlers, resets the shared state to 0, starts the fetch and polls each
    /// frame. Callers check only for state 1, so a timeout (state still 0) counts as failure. The
    /// handlers are removed at the end, so a response arriving after the timeout no longer changes
    /// the state.
    /// </summary>
    IEnumerator GetCloudData(Firebase f)
    {
        // Setup the key and callbacks
        f.OnFetchSuccess += GetCloudDataOKHandler;
        f.OnFetchFailed += GetCloudDataFailHandler;

        
        cloudRetrievalState = 0; // no result yet
        
        StartCoroutine(Firebase.ToCoroutine((Action<string>)f.GetValue, string.Empty));


        // Waits at most 2 seconds of wall-clock time, measured with DateTime.Now rather than game
        // time.
        DateTime failauto = DateTime.Now.AddSeconds(2);
        while (cloudRetrievalState == 0 && DateTime.Now<failauto)
        {
            yield return null;
        }


        if (cloudRetrievalState == 0)
        {
            Debug.Log( "Timed out from getting cloud data" );
        }
        
        //Clean up
        f.OnFetchSuccess -= GetCloudDataOKHandler;
        f.OnFetchFailed -= GetCloudDataFailHandler;          
    }   
    
// === START/END STORE ========================
    
    public bool DisplayStore() 
    {
        // Every pack needs a non-empty price from pU. The first empty price shows the closed-store
        // alert and returns false before anything is built. Prices read before that point stay in
        // cost.
        for (int i = 0; i < NumCoinPacks; i++)
        {
            string newCost = pU.GetPrice (purchaseCode[i]);
            
            if (newCost != String.Empty)
            {
                cost[i] = newCost;
            }
            else
            {
                // need to alert someone that there was a problem contacting the store
                StartCoroutine( StoreUnavailableAlert() );
                return false;
            }
        }    
        
        BuildStore();
        // Limits worked for camera y 0, worldHeight 10, header and footer 1 each, and itemHeight 2
        // (storeHeight 12). listY = 6 − 5 + 1 = 2, so storeMaxY = 2 and storeMinY = 2 − 2 − 1 − 1
        // = −2. At −2 the top row sits just under the header; at 2 the bottom row sits just above
        // the footer.
        storeMaxY = listY + Camera.main.transform.position.y;
        storeMinY = listY - (storeHeight - wC.worldHeight) - headerHeight - footerHeight + Camera.main.transform.position.y;
        
        // When the list fits between header and footer, both limits equal the camera y, so the
        // list cannot move.
        if (storeHeight < wC.worldHeight - headerHeight - footerHeight)
        {
            storeMinY = storeMaxY = Camera.main.transform.position.y;
        }
       
        // The list starts at storeMinY, which shows its top rows.
        storePos = new Vector3(0, storeMinY, scrollStore.transform.position.z);

        
        amDragging = false;
        amScrolling = false;
        lastDeltaY = lastDeltaTime = 0;
        canBeScrolled = true;
        

        // Both holders start just off the left edge and slide to x 0 over 0.25 seconds.
        scrollHandle.transform.position = new Vector3( -wC.worldWidth * 1.05f, Camera.main.transform.position.y, 1);
        scrollStore.transform.position = new Vector3( -wC.worldWidth * 1.05f, storePos.y, 2);

        
        LeanTween.moveLocalX(scrollHandle, 0, 0.25f).setEase(LeanTweenType.easeOutQuad);
        LeanTween.moveLocalX(scrollStore, 0, 0.25f).setEase(LeanTweenType.easeOutQuad);
        
        pageDisplayed = true;
        return true; 

    }
    
    /// <summary>
    /// Uses the same price check as DisplayStore. On success the coin box enters from x =
    /// −worldWidth; RemoveBuyCoins sends it to +worldWidth, so each show places it back on the left
    /// first.
    /// </summary>
    public bool DisplayBuyCoins() 
    {

        for (int i = 0; i < NumCoinPacks; i++)
        {
            string newCost = pU.GetPrice (purchaseCode[i]);
            
            if (newCost != String.Empty)
            {
                cost[i] = newCost;
            }
            else
            {
                // need to alert someone that there was a problem contacting the store
                StartCoroutine( StoreUnavailableAlert() );
                return false;
            }
        }


        
        UpdateBuyCoinBox();

        coinBoxDisplayObject.transform.position = new Vector3( -wC.worldWidth, 0, -7 );

        LeanTween.moveX(coinBoxDisplayObject, 0 , 0.3f);

        return true; 
    }

    /// <summary>
    /// Pauses WallManager scrolling if one exists, darkens the screen and shows an alert. It then
    /// waits frame by frame until m.response becomes non-zero before restoring both.
    /// </summary>
    public IEnumerator StoreUnavailableAlert()
    {
        Messenger m = new Messenger();
        ScreenEffects sE = (ScreenEffects) FindObjectOfType(typeof(ScreenEffects));
        WallManager wM = (WallManager) FindObjectOfType(typeof(WallManager));
        if ( wM != null )
        {
            wM.canBeScrolled = false;
        }

        sE.DarkenScreen();
        m.Alert("STORE CLOSED", "There was a problem\nopening the store\n\nPlease check your\ninternet connection\nand try again");
            
        while ( m.response == 0 )
        {
            yield return null;
        }

        if ( wM != null )
        {
            wM.canBeScrolled = true;
        }
        

        sE.LightenScreen();       
    }
    
    /// <summary>
    /// Looks up the header, footer, title and background by scene name, so objects with exactly
    /// these names must exist. It parents them under scrollHandle so they slide in and out with the
    /// store.
    /// </summary>
    public void BuildStore() 
    {

        // Status bar
        
        GameObject temp = GameObject.Find ("StatusHeader");
        temp.transform.localScale = new Vector3(wC.worldWidth * 1.05f, headerHeight * 1.02f, temp.transform.localScale.z);
        temp.transform.position = new Vector3(0, (wC.worldHeight/2)-(headerHeight/2), -101.5f);
        temp.transform.parent = scrollHandle.transform;
        temp.GetComponent<Renderer>().material.color = new Color(130.0f/255.0f, 5.0f/255.0f, 5.0f/255.0f);
        
        temp = GameObject.Find ("StatusFooter");
        temp.transform.localScale = new Vector3(wC.worldWidth * 1.05f, footerHeight, temp.transform.localScale.z);
        temp.transform.position = new Vector3(0, 0-(wC.worldHeight/2) + (footerHeight/2), -101.5f);
        temp.transform.parent = scrollHandle.transform;
        temp.GetComponent<Renderer>().material.color = new Color(160.0f/255.0f, 35.0f/255.0f, 35.0f/255.0f);
        

        temp = GameObject.Find ("Ability");
        temp.transform.position = new Vector3(0, (wC.worldHeight/2)-(headerHeight/2), -101.6f);
        temp.GetComponent<TextMesh>().text = "STORE";
        tM.ScaleTextToHeight(temp, headerHeight/3);
        temp.transform.parent = scrollHandle.transform;
        
        temp = GameObject.Find ("StoreBackground");
        temp.transform.localScale = new Vector3(wC.worldWidth*1.02f, wC.worldHeight, 1.0f);
        temp.transform.position = new Vector3( 0, 0, -99.9f);
        temp.transform.parent = scrollHandle.transform;

        
        // Row height is read from the prefab's bounds, since every row is an instance of it.
        itemHeight = storeItemPrefab.GetComponent<Renderer>().bounds.size.y;
        // This assumes the items made in Start are all of this height.
        storeHeight = itemHeight * NumItems;
        
        // A list that fits gets listY 0; otherwise listY is the amount it overhangs the bottom of
        // the screen, plus the footer height.
        if (storeHeight <= (wC.worldHeight - headerHeight - footerHeight))
        {
            listY = 0;
        }
        else
        {
            listY = (storeHeight / 2.0f) - (wC.worldHeight / 2.0f) + footerHeight;
        }
        
        // Rows are stacked bottom-up from the last pack, so row 0 ends up at the top. Starting
        // with light false leaves rows 5, 3 and 1 on the prefab texture, while rows 4, 2 and 0 get
        // lightBackground.
        float itemY = -(storeHeight / 2.0f) + (itemHeight / 2.0f);
        Boolean light = false; 
        for (int i = NumCoinPacks-1; i >= 0; i--)
        {   
            storeItemDisplayObject[i].transform.position = new Vector3(0, itemY, -101.0f ); 
            if (light)
            {
                storeItemDisplayObject[i].GetComponent<Renderer>().material.mainTexture = lightBackground;
            }
            light = !light;

            itemY = itemY + itemHeight;
            storeItemDisplayObject[i].transform.parent = scrollStore.transform;            
        }         
        
        UpdateStorePage();
    }
    
    /// <summary>
    /// Refreshes badges, prices, sale tags and buttons on the list rows from popularItem,
    /// itemStatus, cost and saleCost.
    /// </summary>
    void UpdateStorePage()
    {
        int i;
        
        // The last pack always gets the Best Value badge, and all other badges are hidden first.
        int itemNum = NumCoinPacks-1; // ### make more generic
        for (i = 0; i < NumCoinPacks; i++)
        {
            GameObject badge = storeItemDisplayObject[i].transform.FindChild("Badge").gameObject;
            
            if (i == itemNum)
            {
                badge.GetComponent<Renderer>().material.mainTexture = bestValueTexture;
                badge.transform.FindChild("Text").GetComponent<TextMesh>().text = "Best\nValue";
                badge.SetActive(true);
            }
            else
            {
                badge.SetActive(false);
            }
        }
        // popularItem must be −1 or a valid row index, since it indexes storeItemDisplayObject
        // directly. It cannot override the Best Value badge.
        if (popularItem != -1 && popularItem != itemNum)
        {
            GameObject badge = storeItemDisplayObject[popularItem].transform.FindChild("Badge").gameObject;
            badge.GetComponent<Renderer>().material.mainTexture = mostPopularTexture;
            badge.transform.FindChild("Text").GetComponent<TextMesh>().text = "Most\nPopular";
            badge.SetActive(true);
        }
        
        for (i = 0; i < NumCoinPacks; i++)
        {
            GameObject saleObject = storeItemDisplayObject[i].transform.FindChild("Sale").gameObject;
            
            // A bought row hides its buy button, info and sale tag, and shows the Bought marker.
            if (itemStatus[i] == Bought)
            {
                storeItemDisplayObject[i].transform.FindChild("Bought").gameObject.SetActive(true);                
                storeItemDisplayObject[i].transform.FindChild("ButtonWide").gameObject.SetActive(false); 
                storeItemDisplayObject[i].transform.FindChild("Info").gameObject.SetActive(false);  
                saleObject.SetActive(false);
            }
            else if (itemStatus[i] == UnAvailable)
            {
                // An unavailable row keeps its button but greys it out and sets itemNum to −1,
                // which BuyItem ignores.
                saleObject.SetActive(false);

                GameObject temp = storeItemDisplayObject[i].transform.FindChild("ButtonWide").gameObject;
                temp.GetComponent<Renderer>().material.mainTexture = nG.buttonInactive;
                temp.GetComponent<BuyItem>().itemNum = -1;
            }
            else
            {
                // An available row shows its store price, a sale tag only when saleCost is
                // non-empty, and a green button carrying its own index.
                storeItemDisplayObject[i].transform.FindChild("ButtonWide").FindChild("ButtonText").GetComponent<TextMesh>().text = cost[i]; 

                if (i >= NumCoinPacks)
                {
                    storeItemDisplayObject[i].transform.FindChild("Info").gameObject.SetActive(true);  
                }
                else
                {
                    storeItemDisplayObject[i].transform.FindChild("Info").gameObject.SetActive(false);  
                } 
                
                storeItemDisplayObject[i].transform.FindChild("Bought").gameObject.SetActive(false);                                   
                storeItemDisplayObject[i].transform.FindChild("ButtonWide").gameObject.SetActive(true); 
                
                if(saleCost[i] != String.Empty)
                {
                    saleObject.transform.FindChild("Text").GetComponent<TextMesh>().text = saleCost[i]; 
                    saleObject.SetActive(true);
                }
                else
                {
                    saleObject.SetActive(false);
                }
                
                GameObject temp = storeItemDisplayObject[i].transform.FindChild("ButtonWide").gameObject;
                temp.GetComponent<Renderer>().material.mainTexture = nG.buttonGreen;
                temp.GetComponent<BuyItem>().itemNum = i;
            }
        }
    }
    
    /// <summary>
    /// Applies the same badge and sale-tag rules as UpdateStorePage to the coin-box tiers, but has
    /// no status handling; the tiers' button indices come from Start.
    /// </summary>
    void UpdateBuyCoinBox()
    {
        int i;
        
        int itemNum = NumCoinPacks-1; // ### make more generic
        for (i = 0; i < NumCoinPacks; i++)
        {
            GameObject badge = coinTier[i].transform.FindChild("Badge").gameObject;
            
            if (i == itemNum)
            {
                badge.GetComponent<Renderer>().material.mainTexture = bestValueTexture;
                badge.transform.FindChild("Text").GetComponent<TextMesh>().text = "Best\nValue";
                badge.SetActive(true);
            }
            else
            {
                badge.SetActive(false);
            }
        }
        if (popularItem != -1 && popularItem != itemNum)
        {
            GameObject badge = coinTier[popularItem].transform.FindChild("Badge").gameObject;
            badge.GetComponent<Renderer>().material.mainTexture = mostPopularTexture;
            badge.transform.FindChild("Text").GetComponent<TextMesh>().text = "Most\nPopular";
            badge.SetActive(true);
        }
        
        for (i = 0; i < NumCoinPacks; i++)
        {
            GameObject saleObject = coinTier[i].transform.FindChild("Sale").gameObject;
             

            coinTier[i].transform.FindChild("ButtonWide").FindChild("ButtonText").GetComponent<TextMesh>().text = cost[i];             
            
            if(saleCost[i] != String.Empty)
            {
                saleObject.transform.FindChild("Text").GetComponent<TextMesh>().text = saleCost[i]; 
                saleObject.SetActive(true);
            }
            else
            {
                saleObject.SetActive(false);
            }
            
            GameObject temp = coinTier[i].transform.FindChild("ButtonWide").gameObject;
            
      
        }
    }
    
    /// <summary>
    /// Refreshes the coin display, stops scrolling input and slides both holders off to the left.
    /// UnParent runs when the handle's tween completes.
    /// </summary>
    public void RemoveStore() 
    {
        InfoBar iB = (InfoBar) FindObjectOfType(typeof(InfoBar));
        iB.RefreshCoins();
        canBeScrolled = false;
        LeanTween.moveLocalX(scrollHandle, -wC.worldWidth * 1.05f, 0.25f).setEase(LeanTweenType.easeInQuad).setOnComplete(UnParent);
        LeanTween.moveLocalX(scrollStore, -wC.worldWidth * 1.05f, 0.25f).setEase(LeanTweenType.easeInQuad);
        pageDisplayed = false;
    }
    
        public void RemoveBuyCoins() 
    {
        LeanTween.moveLocalX(coinBoxDisplayObject, wC.worldWidth , 0.3f).setEase(LeanTweenType.easeInQuad);        
    }    
    
    /// <summary>
    /// Shows the coin box over a darkened screen at depth −6.5, then waits until nG.choiceMade is
    /// non-zero. BuyItem sets it to 1 after a purchase made while the store list is hidden.
    /// </summary>
    public IEnumerator GetMoreCoins() 
    {
        sE.SetDarkDepth(-6.5f);        
        sE.DarkenScreen();

        // If prices are missing, DisplayBuyCoins shows the alert and returns false, so the wait is
        // skipped.
        if (DisplayBuyCoins())
        {
            nG.choiceMade = 0;
            while (nG.choiceMade == 0) // No choice made
            {
                yield return null;
            }
            nG.choiceMade = 0;
            
            RemoveBuyCoins();
        }
        
        sE.SetDarkDepthDefault();
        sE.DarkenScreen();           
    }
    
    /// <summary>
    /// Detaches the rows so scrollStore can be reused, and parks both holders at wC.hidden. The
    /// header and footer stay under scrollHandle.
    /// </summary>
    void UnParent () 
    {
        for (int i = 0; i < NumItems; i++)
        {
            storeItemDisplayObject[i].transform.parent = null;
        }
        scrollHandle.transform.position = scrollStore.transform.position = wC.hidden;
        
    }

// === BUTTONS ==========================        
    
    
    public IEnumerator BuyItem( int itemNum )
    {
        // An index of −1 comes from an unavailable row's button; out-of-range indices are also
        // ignored.
        if (itemNum == -1 || itemNum >= NumCoinPacks)
        {
            yield break;
        }
        
        pU.BuyProduct ( purchaseCode[itemNum] );
        // Waits a frame at a time while pU reports Processing. Only PurchaseSucceeded grants
        // coins; any other final state ends silently.
        while ( pU.purchaseState == Purchaser.Processing )
        {
            yield return null;
        }
        
        if ( pU.purchaseState == Purchaser.PurchaseSucceeded )
        {
            yield return StartCoroutine( rC.ActivateRewardClaimer( contentCoinPacks[itemNum], RewardClaimer.Coins ) );           
            // Setting choiceMade to 1 ends the wait loop in GetMoreCoins.
            if ( pageDisplayed == false) // not in the store means the coins were bought from the coin box
            {
                nG.choiceMade = 1;          
            }
        }
    }
    
    /// <summary>
    /// Ends immediately and shows nothing.
    /// </summary>
    public IEnumerator ShowItemInfo( int itemNum )
    {
        yield break;
    }

// === UPDATE ===========================
    void Update()
    {
        // Scrolling input is read only while the store list is shown and scrolling is enabled.
        if (!pageDisplayed) 
        {
            return;
        }
        
        if (!canBeScrolled) 
        {
            return;
        }
        
        // Only a single-finger touch is handled; with any other touch count the inertia branch
        // runs instead.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);
            
            if (touch.phase == TouchPhase.Moved)
            {
                
                // A vertical move larger than 5 pixels in one frame marks the gesture as a drag.
                // Smaller moves still scroll, but their release is treated as a tap.
                if ((touch.deltaPosition.y > 5) || (touch.deltaPosition.y < -5)) // Half a pixel ish
                {
                    amDragging = true;
                }
                
                lastDeltaY = touch.deltaPosition.y;
                
                // Pixels are converted to world units by worldHeight / Screen.height. For example,
                // 40 pixels with worldHeight 10 on a 2000-pixel screen moves the list by 0.2
                // units.
                storePos.y += touch.deltaPosition.y * (wC.worldHeight / Screen.height); 
                
                if (storePos.y > storeMaxY)
                {
                    storePos.y = storeMaxY;
                }
                
                if (storePos.y < storeMinY)
                {
                    storePos.y = storeMinY;
                }   

                scrollStore.transform.position = new Vector3( 0, storePos.y, scrollStore.transform.position.z);          
            }
            else if (touch.phase == TouchPhase.Ended)
            {
                
                // A tap stops any inertia and casts a ray along +z from the touch point on the
                // near plane. It then sends OnTap to whatever collider it hits, which need not
                // handle it.
                if (!amDragging)
                {
                    Debug.Log ("store scroller thinks this as just a tap"); 
                    if (amScrolling == true)
                    {   
                        scrollVelocity = 0; // Stop motion
                        amScrolling = false;
                    }
                    
                    Vector3 wp = Camera.main.ScreenToWorldPoint ( new Vector3(touch.position.x, touch.position.y, Camera.main.nearClipPlane) );                                        
                    Ray ray = new Ray(wp, new Vector3(0,0,1.0f));
                    RaycastHit hit;
                    
                    if (Physics.Raycast(ray, out hit))
                    {
                        hit.collider.SendMessage( "OnTap", SendMessageOptions.DontRequireReceiver );
                    }            
                }
                else 
                {
                    // possible scroll event 
                    
                    Debug.Log ("store scroller thinks i've stopped dragging");                    
                    // Releasing at either limit ends the drag with no fling.
                    if (storePos.y == storeMinY || storePos.y == storeMaxY)
                    {
                        amDragging = false;
                        return;
                    }
                    
                    lastDeltaTime = touch.deltaTime;
                    // The 0.01 s floor keeps a near-zero frame time from producing a huge
                    // velocity.
                    if (lastDeltaTime < 0.01f) // Basically same position as before
                    {
                        lastDeltaTime = 0.01f; // Dont' want to have infinite velocity, do we...
                    }
                    
                    // Velocity is the last frame's move in world units divided by its duration,
                    // truncated to an int. For example, 0.2 units over 0.016 s is 12.5, which
                    // becomes 12. A fling slower than 1 unit per second truncates to 0, so there
                    // is no inertia.
                    scrollVelocity = (int) ( (lastDeltaY * (wC.worldHeight /Screen.height)) / lastDeltaTime);                    
                    timeTouchPhaseEnded = Time.time;
                    amDragging = false;
                    amScrolling = true;   
                    
                    lastDeltaY = lastDeltaTime = 0;
                }
            }
        }
        else if (scrollVelocity != 0)
        {
            // Interpolate the content
            float timePassed = (Time.time - timeTouchPhaseEnded) / inertiaDuration;
            // Smoothstep easing t·t·(3 − 2t) takes the velocity from its fling value down to 0. At
            // t = 0.5 the factor is 0.5, so half the speed remains.
            float distPerSec = scrollVelocity + ((0 - scrollVelocity) * ((timePassed) * (timePassed) * (3- 2*(timePassed))));
            storePos.y += distPerSec * Time.deltaTime;
            
            // Hitting a limit reverses the velocity and caps it at magnitude 2, so the list
            // bounces only gently back inside.
            if (storePos.y < storeMinY)
            {
                scrollVelocity = -scrollVelocity; // Bounce it back
                if (scrollVelocity > 2)
                {
                    scrollVelocity = 2; // Make it difficult to have random wild movements at the end of the list
                }                
                storePos.y = storeMinY;
            }
            if (storePos.y > storeMaxY)
            {
                scrollVelocity = -scrollVelocity;
                if (scrollVelocity < -2)
                {
                    scrollVelocity = -2; // Make it difficult to have random wild movements at the end of the list
                }
                storePos.y = storeMaxY;
            }            
            
            // With inertiaDuration at 1, inertia stops once one second has passed since release.
            if (timePassed >= inertiaDuration)
            {
                scrollVelocity = 0;
                amScrolling = false;
            }
            
            scrollStore.transform.position = new Vector3( 0, storePos.y, scrollStore.transform.position.z); 
        }
    }

// === Misc =============================
    
    public int ContentCoinPack( int n )
    {
        // Any n below NumCoinPacks returns that pack's coin count; larger values log an error and
        // return 0.
        if (n < NumCoinPacks)
        {
            return contentCoinPacks[n];
        }
        
        Debug.Log( "ERROR - invalid coin pack requested" ); 
        return 0;
    }
}
