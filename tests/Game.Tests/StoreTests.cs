/*
 * Drives the store as a player reaches it from the level wall, started at level 12 through Play,
 * and checks coins, prompts and state afterwards. OpenStore is the shared entry: it starts the
 * game, taps the first tab and waits for the store's texts. Each test sets its own services first:
 * billing paying or not, seeded cloud data, or the network off.
 */
using FirebaseCSharp;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The store tab, its coin packs, the billing service's answers, sale prices from the cloud and
// restore purchases, as a player reaches them from the level wall.
public class StoreTests {

	/// <summary>
	/// The number after "#" picks which pack's buy button is tapped.
	/// </summary>
	const string Pack = "New Game Object/ShopItem(Clone)/ButtonWide#";

	/// <summary>
	/// more seeds extra progress or services before the scene is built.
	/// </summary>
	static PlayerStats OpenStore(System.Action more = null){
		Play.ToWall(12, more);
		Play.Do("tap Tab(Clone)#1");
		Play.Until(() => Play.Shows("STORE") && Play.Shows("500,000"), 5f);
		return Object.FindObjectOfType<PlayerStats>();
	}

	[Fact]
	public void TheStoreOpensAndABuyIsAnsweredUnpaid(){
		PlayerStats pS = OpenStore();
		Assert.True(Play.Shows("$0.99"));

		Play.Do("tap " + Pack + "1");
		Play.Answer("PURCHASE FAILED");
		Play.Until(() => !Play.Shows("Buying..."), 5f);
		Assert.Equal(0, pS.coins);
	}

	[Fact]
	public void APaidBuyGivesThePacksCoins(){
		PlayerStats pS = OpenStore();
		// Left unset, as in the test above, the billing answer is a failed purchase.
		UnityPurchasing.testPays = true;

		Play.Do("tap " + Pack + "2");
		Play.Until(() => Play.Shows("PURCHASE MADE"), 5f);
		Assert.Equal(25000, pS.coins);
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Play.Until(() => Play.Shows("25,000 COINS"), 5f);
		Play.Do("tap RewardDevice(Clone)");
		// Collecting the reward must not credit the pack's coins a second time.
		Play.Until(() => Object.FindObjectOfType<RewardClaimer>().status == RewardClaimer.Inactive, 5f);
		Assert.Equal(25000, pS.coins);
	}

	[Fact]
	public void SalePricesAndTheMostPopularPackComeFromTheCloud(){
		OpenStore(() => Firebase.Seed("{\"Store\": {\"MostPopular\": 2, \"SaleItems\": {\"Version1-2-0\": 4,"
			+ " \"0\": \"\", \"1\": \"WAS $1.99\", \"2\": \"\", \"3\": \"\", \"4\": \"\", \"5\": \"\"}}}"));

		Assert.True(Play.Shows("WAS $1.99"));
		Assert.True(Play.Shows("Most\\nPopular"));
		// saleVersion is stored from the seeded SaleItems entry.
		Assert.Equal("4", PlayerPrefs.GetInt("saleVersion").ToString());
	}

	[Fact]
	public void OfflineTheStoreTabSaysTheStoreIsClosed(){
		Play.ToWall(12);
		// The network goes down only after the wall is up, so only the store tab meets it.
		Engine.online = false;

		Play.Do("tap Tab(Clone)#1");
		Play.Until(() => Play.Shows("STORE CLOSED"), 5f);
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Engine.Run(1f);
		Assert.False(Play.Shows("500,000"));
		Assert.Equal(TabManager.Unselected, Object.FindObjectOfType<TabManager>().currentTabConfig);
	}

	// Closed from another page's tab, the store hands the taps back to the wall.
	[Fact]
	public void OfflineTheStoreTabFromTheStatusPageGivesTheWallBack(){
		NumbersGameMain nG = Play.ToWall(12);
		Play.Do("tap Tab(Clone)#3");
		Engine.Run(1f);
		Engine.online = false;

		Play.Do("tap Tab(Clone)#1");
		Play.Until(() => Play.Shows("STORE CLOSED"), 5f);
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Engine.Run(1f);
		// The tile tap reaching the challenge box shows that taps reach the wall again.
		Play.Do("tap WallLevel1(Clone)#2");
		Play.Until(() => nG.state == "ShowLevelChallenge", 5f);
	}

	[Fact]
	public void RestorePurchasesRestoresNothingAndGivesTheButtonBack(){
		Play.ToWall(12);
		Play.OpenOptions();

		Play.Do("tap OptionsBoxAndroid/OptionsRestore");
		Play.Until(() => Play.Shows("Restore purchases"), 5f);
		Assert.Equal(Purchaser.Off, Object.FindObjectOfType<Purchaser>().purchaseState);
		Assert.False(Object.FindObjectOfType<PowerOpManager>().thirdSlotBought);
		Assert.False(Object.FindObjectOfType<OptionsPage>().buttonPressed);
	}
}
