/*
 * Holds the coin prices for sections, challenges, tiered helpers and the Facebook connection
 * reward. Start loads them from PlayerPrefs or built-in defaults, and simple index getters serve
 * them. Once the stored update time has passed and a connectivity probe succeeds, RefreshCloudData
 * runs GetEconomyFromCloud. That coroutine fetches each price table from Firebase only when its
 * cloud version number differs from the stored one, then writes the new values and version back to
 * PlayerPrefs. Every fetch goes through GetCloudData, which talks to its handlers through the
 * shared cloudRetrievalState and retrievedData fields, so fetches must run one at a time, as
 * GetEconomyFromCloud does by yielding on each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FirebaseCSharp;

public class Economy : MonoBehaviour
{
    /// <summary>
    /// Sized by GetSavedOrDefaultData: ten section prices, three challenge prices and a 7-by-3
    /// helper table indexed [type, tier].
    /// </summary>
    private int[] sectionCoins;
    private int FBconnectionCoins;
    private int[] challengeCoins;
    private int[,] powerOpCost;
    /// <summary>
    /// Is 0 while a fetch is pending, 1 after success with retrievedData set, and 2 after failure;
    /// the two handlers write it and GetCloudData polls it.
    /// </summary>
    private int cloudRetrievalState;
    private DataSnapshot retrievedData;

    /// <summary>
    /// Loaded from PlayerPrefs only inside GetEconomyFromCloud and compared against the matching
    /// cloud Version node.
    /// </summary>
    private int sectionVersion;
    private int challengeVersion;
    private int helperVersion;

    /// <summary>
    /// Earliest time the next cloud refresh may run, pushed a day ahead only after a refresh where
    /// every fetch succeeded.
    /// </summary>
    private DateTime timeToUpdate;

    void Start()
    {
        GetSavedOrDefaultData();
        // With nothing stored the default is the current time, so the first RefreshCloudData call
        // is due at once; an unparsable string leaves DateTime.MinValue, which is also due.
        DateTime.TryParse(PlayerPrefs.GetString("timeToUpdateEconomy", DateTime.Now.ToString()), out timeToUpdate);
    }

    public void RefreshCloudData()
    {       
        // Before the due time the call only logs, so callers can invoke it freely.
        if (timeToUpdate <= DateTime.Now)
        {
            StartCoroutine(checkIntConnection((bool isConnected) =>
            {
                if (isConnected)
                {
                    Debug.Log("Refreshing economy");
                    StartCoroutine(GetEconomyFromCloud());
                }
                else
                {
                    Debug.Log("Not connected so economy not loaded");
                }
            })
          );
        }
        else
        {
            Debug.Log("Not time to refresh economy: " + timeToUpdate.ToString());
        }

    }

    /// <summary>
    /// Reports true through the callback when the request completes without an error, false
    /// otherwise; the result arrives asynchronously rather than being returned.
    /// </summary>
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

    void GetSavedOrDefaultData()
    {
        // Get whether already get FB Connectiong coins.. if not get them by chnaging default number here...
        FBconnectionCoins = PlayerPrefs.GetInt("FBconnectionCoins", 3500);
    
        // Section Costs  ... default
        sectionCoins = PlayerPrefsX.GetIntArray("sectionCoins",-1,10);
        // The code treats -1 in the first slot as nothing saved and fills in the defaults.
        if(sectionCoins[0] == -1)
        {
            sectionCoins[0] = 5000;
            sectionCoins[1] = 5000;
            sectionCoins[2] = 7500;
            sectionCoins[3] = 7500;
            sectionCoins[4] = 10000;
            sectionCoins[5] = 10000;
            sectionCoins[6] = 12500;
            sectionCoins[7] = 12500;
            sectionCoins[8] = 15000;
            sectionCoins[9] = 20000;
        }

        // Challenge Costs .. default
        challengeCoins = PlayerPrefsX.GetIntArray("challengeCoins", -1, 3);
        if (challengeCoins[0] == -1)
        {
            challengeCoins[0] = 250;
            challengeCoins[1] = 500;
            challengeCoins[2] = 1500;
        }

        //Helpers cost default
        powerOpCost = new int[7, 3];    // [type]  [tier#]
        int[] t0 = PlayerPrefsX.GetIntArray("powerOpCostTier0", -1, 7);
        int[] t1 = PlayerPrefsX.GetIntArray("powerOpCostTier1", -1, 7);
        int[] t2 = PlayerPrefsX.GetIntArray("powerOpCostTier2", -1, 7);

        // The helper table is saved as three arrays, one per tier, each holding the seven types;
        // if any tier is missing all defaults are used, so saved and default values are never
        // mixed.
        if (t0[0] == -1 ||  t1[0]== -1 || t2[0]== -1)   //  -1 is nothing in PlayerPrefs, also if ONE is -1 assume all are
        {
            // costs for helers 
            powerOpCost[0, 0] = 800;
            powerOpCost[0, 1] = 2000;
            powerOpCost[0, 2] = 4000;
            powerOpCost[1, 0] = 1500;
            powerOpCost[1, 1] = 3800;
            powerOpCost[1, 2] = 7800;
            powerOpCost[2, 0] = 1800;
            powerOpCost[2, 1] = 4500;
            powerOpCost[2, 2] = 9500;
            powerOpCost[3, 0] = 2200;
            powerOpCost[3, 1] = 5500;
            powerOpCost[3, 2] = 11500;
            powerOpCost[4, 0] = 1200;
            powerOpCost[4, 1] = 3000;
            powerOpCost[4, 2] = 6000;
            powerOpCost[5, 0] = 3000;
            powerOpCost[5, 1] = 7500;
            powerOpCost[5, 2] = 15000;
            powerOpCost[6, 0] = 2000;
            powerOpCost[6, 1] = 5000;
            powerOpCost[6, 2] = 10000;
        }
        else
        {
            // costs for helpers 
            for (int i = 0; i < 7; i++)
            {
                // Rebuilds the [type, tier] table from the per-tier arrays, e.g. t2[5] becomes
                // powerOpCost[5, 2].
                powerOpCost[i, 0] = t0[i];
                powerOpCost[i, 1] = t1[i];
                powerOpCost[i, 2] = t2[i];
            }
        }
    }

    IEnumerator GetEconomyFromCloud()
    {
        // Set false by any failed fetch; decides whether the next refresh is postponed.
        bool receivedAllData = true;

        Firebase f = Firebase.CreateNew("economy-db.example", "");
        Firebase economyNode = f.Child("Economy");

        // Check for updated sectionCost version - only update if the is one in cloud and inc number of current version
        yield return StartCoroutine(GetCloudData(economyNode.Child("SectionCoins").Child("Version")));
        // The version is parsed from the raw JSON of that node, so it must be a bare integer.
        if (cloudRetrievalState == 1)
        {
            sectionVersion = PlayerPrefs.GetInt("sectionVersion", 0);
            int latestSectionVersion = Int32.Parse(retrievedData.RawJson);

            // Any difference, up or down, triggers a download; the stored version defaults to 0,
            // so a first run downloads whenever the cloud version is not 0.
            if (latestSectionVersion != sectionVersion)
            {
                // Have a new costs list to get
                yield return StartCoroutine(GetCloudData(economyNode.Child("SectionCoins")));
                if (cloudRetrievalState == 1)
                {
                    // populate sectionCoins with numbers from cloud
                    var data = retrievedData.Value<Dictionary<string, object>>();
                    // The node's children keyed "0" to "9" hold the ten prices in order.
                    for (int i = 0; i < 10; i++)
                        sectionCoins[i] = Int32.Parse(data[i.ToString()].ToString());

                    PlayerPrefsX.SetIntArray("sectionCoins", sectionCoins);
                    // The version is saved only after the prices, so a failed download keeps the
                    // old version and is retried on the next refresh.
                    PlayerPrefs.SetInt("sectionVersion", latestSectionVersion);
                    Debug.Log("Section costs updated");
                }
                else
                {
                    receivedAllData = false;
                    Debug.Log("Tried and failed to update seciont costs");
                }
            }
            else
                Debug.Log("Section Version has not changed");
        }
        else
            receivedAllData = false;

        // Check for updated ChallengeCost version - only update if the is one in cloud and inc number of current version
        yield return StartCoroutine(GetCloudData(economyNode.Child("ChallengeCoins").Child("Version")));
        if (cloudRetrievalState == 1)
        {
            challengeVersion = PlayerPrefs.GetInt("challengeVersion", 0);
            int latestChallengeVersion = Int32.Parse(retrievedData.RawJson);

            if (latestChallengeVersion != challengeVersion)
            {
                // Have a new costs list to get
                yield return StartCoroutine(GetCloudData(economyNode.Child("ChallengeCoins")));
                if (cloudRetrievalState == 1)
                {
                    // populate challengeCoins with numbers from cloud
                    var data = retrievedData.Value<Dictionary<string, object>>();
                    // Same pattern as sections, with children keyed "0" to "2".
                    for (int i = 0; i < 3; i++)
                        challengeCoins[i] = Int32.Parse(data[i.ToString()].ToString());

                    PlayerPrefsX.SetIntArray("challengeCoins", challengeCoins);
                    PlayerPrefs.SetInt("challengeVersion", latestChallengeVersion);
                    Debug.Log("Challenge costs updated");
                }
                else
                {
                    receivedAllData = false;
                    Debug.Log("Tried and failed to update challenge costs");
                }
            }
            else
            Debug.Log("Challenge Version has not changed");

        }
        else
            receivedAllData = false;

        // Check for updated HelperCost version - only update if the is one in cloud and inc number of current version
        yield return StartCoroutine(GetCloudData(economyNode.Child("HelperCost").Child("Version")));
        if (cloudRetrievalState == 1)
        {
            helperVersion = PlayerPrefs.GetInt("helperVersion", 0);
            int latestHelperVersion = Int32.Parse(retrievedData.RawJson);

            if (latestHelperVersion != helperVersion)
            {
                // Have a new costs list to get
                yield return StartCoroutine(GetCloudData(economyNode.Child("HelperCost")));
                if (cloudRetrievalState == 1)
                {
                    // populate powerOpCost with numbers from cloud
                    int[] t0 = new int[7];
                    int[] t1 = new int[7];
                    int[] t2 = new int[7];
                    var data = retrievedData.Value<Dictionary<string, object>>();
                    for (int i = 0; i < 7; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            // Keys put the tier before the type, e.g. type 4 tier 2 is read from
                            // "Tier2-4".
                            string thisTier = "Tier" + j.ToString() + "-" + i.ToString();
                            powerOpCost[i, j] = Int32.Parse(data[thisTier].ToString());
                        }
                        // Per-tier copies match the layout GetSavedOrDefaultData reads back.
                        t0[i] = powerOpCost[i, 0];
                        t1[i] = powerOpCost[i, 1];
                        t2[i] = powerOpCost[i, 2];
                    }

                    PlayerPrefsX.SetIntArray("powerOpCostTier0", t0);
                    PlayerPrefsX.SetIntArray("powerOpCostTier1", t1);
                    PlayerPrefsX.SetIntArray("powerOpCostTier2", t2);
                    PlayerPrefs.SetInt("helperVersion", latestHelperVersion);
                    Debug.Log("Helper costs updated");
                }
                else
                {
                    receivedAllData = false;
                    Debug.Log("Tried and failed to update Helper costs");
                }
            }
            else
                Debug.Log("Helper Cost Version has not changed");

        }
        else
            receivedAllData = false;

        // Check for updated FBConnectionCoin in cloud number.

        yield return StartCoroutine(GetCloudData(economyNode.Child("FBConnectionCoins")));
        // The connection reward has no version node and is fetched on every refresh.
        if (cloudRetrievalState == 1)
        {
            FBconnectionCoins = Int32.Parse(retrievedData.RawJson);
            PlayerPrefs.SetInt("FBconnectionCoins", FBconnectionCoins);
            Debug.Log("FB connection coins: " + FBconnectionCoins.ToString());
        }
        else
        {
            Debug.Log("Tried and failed to update FBConnectionCoins");
            receivedAllData = false;
        }

        // On any failure timeToUpdate keeps its past value, so the next RefreshCloudData call
        // tries again; tables that did update already saved their new versions and are skipped
        // then.
        if (receivedAllData)
        {
            timeToUpdate = DateTime.Now.AddDays(1);
            PlayerPrefs.SetString("timeToUpdateEconomy", timeToUpdate.ToString());
            Debug.Log("Successfully updated economy - new time to update set: " + timeToUpdate.ToString());
        }

    }
    void GetCloudDataFailHandler(Firebase sender, FirebaseError err)
    {
        Debug.Log("[ERR] Get from key: <" + sender.FullKey + ">,  " + err.Message + " (" + (int)err.Status + ")");
        // Any failure sets state 2 so the wait loop in GetCloudData ends.
        cloudRetrievalState = 2;
    }

    void GetCloudDataOKHandler(Firebase sender, DataSnapshot snapshot)
    {
        Debug.Log("Get worked from key: " + sender.FullKey);
        // A node that does not exist comes back as the JSON text null; treating it as failure
        // keeps the callers' parsing from seeing it.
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

    IEnumerator GetCloudData(Firebase f)
    {
        // Handlers are attached for this fetch only and removed after the wait.
        f.OnFetchSuccess += GetCloudDataOKHandler;
        f.OnFetchFailed += GetCloudDataFailHandler;

        // Reset before starting so a state left from the previous fetch cannot end the wait early.
        cloudRetrievalState = 0;
        StartCoroutine(Firebase.ToCoroutine(f.GetValue, ""));
        // Polls once per frame until a handler sets 1 or 2.
        while (cloudRetrievalState == 0)
            yield return null;

        f.OnFetchSuccess -= GetCloudDataOKHandler;
        f.OnFetchFailed -= GetCloudDataFailHandler;
    }

    /// <summary>
    /// n is the helper type 0 to 6 and tier is 0 to 2; values outside those ranges throw
    /// IndexOutOfRangeException.
    /// </summary>
    public int GetCostPowerOp(int n, int tier)
    {
        return powerOpCost[n,tier];
    }

    public int GetFBCoins()
    {
        return FBconnectionCoins;
    }

    /// <summary>
    /// sectionNum ranges 0 to 9.
    /// </summary>
    public int GetSectionCoins(int sectionNum)
    {
        return sectionCoins[sectionNum];
    }

    /// <summary>
    /// cNum ranges 0 to 2.
    /// </summary>
    public int GetChallengeCoins(int cNum)
    {
        return challengeCoins[cNum];
    }
}
