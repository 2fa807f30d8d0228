using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Facebook.Unity;
using FirebaseCSharp;
using UnityEngine;
using Xunit;

// The friends: connecting through the sign-in stand-in (friends tab, options), the connection
// coins, friends' scores read from and the player's own uploaded to the cloud database stand-in,
// the friend bar on the level challenge box, the wall's friend pictures, the friends page,
// inviting and disconnecting.
public class FriendsTests {

	const string BobAndCy = "{\"AllScores\":{\"1002\":{\"levelScores\":[0,5200,4100,3900],\"geniusScore\":[0]},"
		+ "\"1003\":{\"levelScores\":[0,6100],\"geniusScore\":[0]}}}";

	// The account that signs in and the cloud's tree. A start (Engine.Reset) clears both, so this
	// comes after it.
	static void Services(string database = BobAndCy, params (string id, string name)[] friends){
		FB.SetAccount("1001", "Ann Lee", friends.Length > 0 ? friends : new[] { ("1002", "Bob Day"), ("1003", "Cy Ng") });
		Firebase.Seed(database);
	}

	// The player's progress at level 4: levels 1 to 3 won with these scores.
	static void OwnScores(){
		int[] s = Enumerable.Repeat(-1, 151).ToArray();
		s[1] = 7000;
		s[2] = 4500;
		s[3] = 3000;
		PlayerPrefsX.SetIntArray("scoresPerLevel", s);
	}

	static FriendsManager fM { get { return UnityEngine.Object.FindObjectOfType<FriendsManager>(); } }

	// Connects with the friends tab's button and collects the coins; the page then shows the list.
	static void ConnectOnFriendsTab(){
		Play.Do("tap Tab(Clone)#4");
		Engine.Run(1f);
		Play.Do("tap New Game Object/Connect(Clone)");
		Play.Until(() => Play.Shows("Tap to collect"), 5f);
		Play.Do("tap RewardDevice(Clone)");
		Play.Until(() => fM.friendDataLoaded, 5f);
		Engine.Run(1f);
	}

	// Connects with the options page's button and closes the page again.
	static void ConnectInOptions(){
		Play.OpenOptions();
		Play.Do("tap OptionsBoxAndroid/OptionsConnect");
		Play.Until(() => Play.Shows("Tap to collect"), 5f);
		Play.Do("tap RewardDevice(Clone)");
		Play.Until(() => Play.Shows("FB Connected"), 5f);
		Play.Do("tap OptionsBoxAndroid/OptionsClose");
		Engine.Run(1f);
	}

	static string Coins(){
		return Device.Find("StatusBar/NumCoins").GetComponent<TextMesh>().text;
	}

	// The title and rank shown on the friends page's row of that name.
	static string RowStatus(string name){
		float y = At(name).y;
		return Device.Screen().Select(l => l.Split(new[] { "  text \"" }, StringSplitOptions.None))
			.Where(p => p.Length == 2 && p[1].Contains("/FriendStatus") && Math.Abs(float.Parse(p[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[1], CultureInfo.InvariantCulture) - y) < 20)
			.Select(p => p[1].Substring(0, p[1].IndexOf('"'))).First();
	}

	// Where a text is on the screen (the first one listed).
	static Vector2 At(string text){
		string line = Device.Screen().First(l => l.Contains("text \"" + text + "\""));
		string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		return new Vector2(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture));
	}

	[Fact]
	public void ConnectOnFriendsTabPaysCoinsAndListsFriendsByMedals(){
		Play.ToWall(4, OwnScores);
		Services();
		ConnectOnFriendsTab();

		Assert.Equal("3,500", Coins());
		// Ann wins levels 1 and 2 and is second on 3; Bob is third, second and first; Cy second on 1.
		Assert.True(At("Ann").y > At("Bob").y && At("Bob").y > At("Cy").y);
		Assert.Equal("Keen\\nBeginner", RowStatus("Cy"));
		Assert.NotNull(Device.Find("New Game Object/FriendInvite(Clone)"));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void LevelChallengeBoxShowsFriendsScoresBestFirst(){
		Play.ToWall(4, OwnScores);
		Services();
		ConnectInOptions();

		Play.Do("tap WallLevel1(Clone)#1");
		Engine.Run(1f);
		Assert.True(Play.Shows("LEVEL 1"));
		Assert.True(At("7000").x < At("6100").x && At("6100").x < At("5200").x);
		Assert.True(At("Ann").x < At("Cy").x && At("Cy").x < At("Bob").x);
	}

	[Fact]
	public void ConnectingUploadsOwnScoresUnderOwnId(){
		Play.ToWall(4, OwnScores);
		Services();
		ConnectInOptions();

		Assert.Equal("7000", Firebase.Peek("AllScores/1001/levelScores/1"));
		Assert.Equal("3000", Firebase.Peek("AllScores/1001/levelScores/3"));
		Assert.Equal("-1", Firebase.Peek("AllScores/1001/levelScores/4"));
	}

	[Fact]
	public void ConnectionCoinsArePaidOnceOnly(){
		Play.ToWall(4);
		Services();
		ConnectOnFriendsTab();
		Play.Do("tap Tab(Clone)#4");
		Play.Until(() => Play.Shows("COINS!!"), 3f);
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Engine.Run(1f);

		// Disconnect in options, then connect again on the friends tab: no second reward.
		Play.OpenOptions();
		Play.Do("tap OptionsBoxAndroid/OptionsConnect");
		Engine.Run(1f);
		Assert.True(Play.Shows("FB Unconnected"));
		Play.Do("tap OptionsBoxAndroid/OptionsClose");
		Engine.Run(1f);
		Play.Do("tap Tab(Clone)#4");
		Engine.Run(1f);
		Assert.True(Play.Shows("Connect"));
		Assert.False(Play.Shows("free coins"));
		Play.Do("tap New Game Object/Connect(Clone)");
		Play.Until(() => fM.friendDataLoaded, 5f);
		Engine.Run(1f);
		Assert.False(Play.Shows("Tap to collect"));
		Assert.Equal("3,500", Coins());
		Assert.True(Play.Shows("Bob"));
	}

	[Fact]
	public void DisconnectInOptionsSignsOutAndTakesFriendsAway(){
		Play.ToWall(4);
		Services();
		ConnectInOptions();
		Assert.Equal(3, fM.numFBfriends);

		Play.OpenOptions();
		Play.Do("tap OptionsBoxAndroid/OptionsConnect");
		Engine.Run(1f);
		Assert.True(Play.Shows("FB Unconnected"));
		Assert.False(FB.IsLoggedIn);
		Assert.Equal(1, fM.numFBfriends);
		Assert.False(fM.friendDataExists);
	}

	// The sign-in is kept on the device: the next start loads the friends by itself, until the
	// player disconnects.
	[Fact]
	public void SignInLastsAcrossRestartsUntilDisconnected(){
		Play.ToWall(4);
		Services();
		ConnectInOptions();

		Play.Restart(() => Services());
		Assert.True(fM.friendDataLoaded);
		Assert.Equal(3, fM.numFBfriends);
		Play.Until(() => Play.Shows("COINS!!"), 3f);	// the coin tip, first seen on this start
		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Engine.Run(1f);
		Play.OpenOptions();
		Assert.True(Play.Shows("FB Connected"));
		Play.Do("tap OptionsBoxAndroid/OptionsConnect");
		Engine.Run(1f);

		Play.Restart(() => Services());
		Assert.False(FB.IsLoggedIn);
		Assert.Equal(1, fM.numFBfriends);
	}

	[Fact]
	public void InviteFromFriendsPageIsAnsweredCancelled(){
		Play.ToWall(4);
		Services();
		ConnectOnFriendsTab();

		TextWriter err = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try {
			Play.Do("tap New Game Object/FriendInvite(Clone)");
		} finally {
			Console.SetError(err);
		}
		Assert.Contains("Invite Friend {Result=0}", log.ToString());
		Assert.True(Play.Shows("Bob"));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ConnectingOfflineAlertsAndKeepsTheConnectButton(){
		Play.ToWall(4);
		Services();
		Engine.online = false;
		Play.Do("tap Tab(Clone)#4");
		Engine.Run(1f);
		Play.Do("tap New Game Object/Connect(Clone)");
		Engine.Run(1f);
		Assert.True(Play.Shows("NO CONNECTION"));

		Play.Do("tap MessageBox(Clone)/ButtonOne");
		Engine.Run(1f);
		Assert.True(Play.Shows("And get 3500 free coins"));
		Assert.Equal("0", Coins());
		Assert.False(Play.Shows("Bob"));
	}

	// A friend has reached the last level they scored on; the wall puts their picture there.
	[Theory]
	[InlineData("[0,5200,4100,3900]", 3)]
	[InlineData("[0,6100,0,3000]", 3)]
	[InlineData("[0,4000,-1,-1,-1]", 1)]
	[InlineData("[0]", 0)]
	public void FriendsLevelReachedIsTheirLastScoredLevel(string levelScores, int reached){
		Play.ToWall(4);
		Services("{\"AllScores\":{\"1002\":{\"levelScores\":" + levelScores + ",\"geniusScore\":[0]}}}", ("1002", "Bob Day"));
		ConnectInOptions();

		Assert.Equal(reached, fM.friendLevelReached[1]);
		if (reached > 0) {
			WallManager wM = UnityEngine.Object.FindObjectOfType<WallManager>();
			Vector3 tile = wM.levelDisplayObject[reached].transform.position;
			Vector3 pic = fM.friendDisplayObject[1].transform.position;
			Assert.True(Math.Abs(pic.x - tile.x) < wM.levelWidth && Math.Abs(pic.y - tile.y) < wM.levelWidth);
		}
	}

	// Who leads on a level: the higher score; an unplayed level (-1) trails; a tie goes to the
	// friend.
	[Theory]
	[InlineData(7000, 6100, true)]
	[InlineData(5000, 6100, false)]
	[InlineData(-1, 6100, false)]
	[InlineData(6100, 6100, false)]
	public void TheBestScoreLeadsTheFriendBar(int own, int friend, bool playerFirst){
		Play.ToWall(4, () => {
			int[] s = Enumerable.Repeat(-1, 151).ToArray();
			s[1] = own;
			PlayerPrefsX.SetIntArray("scoresPerLevel", s);
		});
		Services("{\"AllScores\":{\"1003\":{\"levelScores\":[0," + friend + "],\"geniusScore\":[0]}}}", ("1003", "Cy Ng"));
		ConnectInOptions();

		Play.Do("tap WallLevel1(Clone)#1");
		Engine.Run(1f);
		Assert.Equal(playerFirst, At("Ann").x < At("Cy").x);
		Assert.Equal(playerFirst ? 1 : 2, fM.PositionOnLevel(1, 0));
	}

	[Fact]
	public void FriendMissingFromTheCloudHasPlayedNothing(){
		Play.ToWall(4, OwnScores);
		Services("{\"AllScores\":{\"1002\":{\"levelScores\":[0,5200],\"geniusScore\":[0]}}}");
		ConnectInOptions();

		Assert.Equal(0, fM.friendLevelReached[2]);
		Assert.Equal(-1, fM.friendScores[2, 1]);
		Play.Do("tap WallLevel1(Clone)#1");
		Engine.Run(1f);
		Assert.True(Play.Shows("Bob"));
		Assert.False(Play.Shows("Cy"));
	}

	// Friends on one level are grouped on its tile; a tap spreads them out, another gathers them.
	[Fact]
	public void FriendsOnOneLevelAreGroupedAndSpreadOnTap(){
		Play.ToWall(4);
		Services("{\"AllScores\":{\"1002\":{\"levelScores\":[0,5200,4100,3900],\"geniusScore\":[0]},"
			+ "\"1003\":{\"levelScores\":[0,3000,3000,8000],\"geniusScore\":[0]}}}");
		ConnectInOptions();
		WallManager wM = UnityEngine.Object.FindObjectOfType<WallManager>();
		GameObject bob = fM.friendDisplayObject[1], cy = fM.friendDisplayObject[2];
		float tile = wM.levelDisplayObject[3].transform.position.x;

		float grouped = Math.Abs(bob.transform.position.x - cy.transform.position.x);
		Assert.True(grouped < bob.transform.localScale.x);
		Assert.True(Math.Abs(bob.transform.position.x - tile) < wM.levelWidth);

		Device.Tap(Device.ScreenPoint(bob.transform.Find("Frame").gameObject));
		Engine.Run(0.5f);
		Assert.True(Math.Abs(bob.transform.position.x - cy.transform.position.x) > bob.transform.localScale.x);
		Device.Tap(Device.ScreenPoint(bob.transform.Find("Frame").gameObject));
		Engine.Run(0.5f);
		Assert.True(Math.Abs(bob.transform.position.x - cy.transform.position.x) < bob.transform.localScale.x);
	}

	// A friend's title counts their A+ levels and their rank their A+ genius levels.
	[Theory]
	[InlineData(0, 0, "Curious\\nBeginner")]
	[InlineData(3, 0, "Able\\nBeginner")]
	[InlineData(7, 2, "Handy\\nStudent")]
	public void FriendsTitleAndRankComeFromTheirAPlusCounts(int aPlus, int geniusAPlus, string shown){
		string levels = "[0" + string.Concat(Enumerable.Repeat(",99999", aPlus)) + ",10]";
		string genius = "[0" + string.Concat(Enumerable.Repeat(",99999", geniusAPlus)) + "]";
		Play.ToWall(4);
		Services("{\"AllScores\":{\"1002\":{\"levelScores\":" + levels + ",\"geniusScore\":" + genius + "}}}", ("1002", "Bob Day"));
		ConnectOnFriendsTab();

		Assert.Equal(shown, RowStatus("Bob"));
	}

	// The player's own row holds every level, 150 too, once all are won (FriendsManager.cs:113, 261).
	[Fact]
	public void OwnScoreOnLevel150CountsOnceAllLevelsAreWon(){
		Play.ToWall(151, () => {
			int[] s = Enumerable.Repeat(5000, 151).ToArray();
			s[150] = 8000;
			PlayerPrefsX.SetIntArray("scoresPerLevel", s);
		});
		Assert.Equal(8000, fM.friendScores[0, 150]);

		Services("{\"AllScores\":{\"1002\":{\"levelScores\":[0,5200],\"geniusScore\":[0]}}}", ("1002", "Bob Day"));
		ConnectInOptions();
		Assert.Equal(8000, fM.friendScores[0, 150]);
		Assert.Equal(1, fM.PositionOnLevel(150, 0));
	}

	// Connecting takes the player's genius scores as they are now, genius level 30 too
	// (FriendsManager.cs:269).
	[Fact]
	public void ConnectingTakesOwnGeniusScoresAsTheyAreNow(){
		Play.ToWall(4);
		// won genius level 30 since the start
		UnityEngine.Object.FindObjectOfType<PlayerStats>().UpdatePlayerScore(-30, 9000, "A+");
		Services();
		ConnectInOptions();

		Assert.Equal(9000, fM.friendExamScores[0, 30]);
	}
}
