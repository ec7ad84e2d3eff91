/*
 * Drives the game's scripts through Host.Run, which returns one text snapshot per step, and checks
 * those snapshots for scene names, panel paths, bracketed button markers and the JSON read back by
 * "get" commands. The indexes here treat s[0] as the starting screen and each later entry as the
 * output after one more command. Host's SignIn, Matched, Play and Kick helpers supply leading
 * commands, so they set where a test's own commands start. The last test skips Run and drives Goal
 * directly on a GameObject.
 */
using System.Linq;
using Xunit;
using static Host;

/// <summary>One test a job, through the game's scripts as the example host joins them.</summary>
public class JobTests
{
    [Fact]
    public void Start_GoesToSigninWithAPresenceEntryRemovedWhenOffline()
    {
        string[] s = Run("get USERS_ONLINE");
        Assert.StartsWith("scene: Signin", s[0]);
        Assert.Contains("{\"-00000001\":{\"status\":\"online\",\"uid\":\"\"}}", s[1]);
        // Only the text after "offline:" is searched, so this line throws an index error if the
        // snapshot has no such marker.
        Assert.DoesNotContain("USERS_ONLINE", s[1].Split("offline:")[1]);
    }

    [Fact]
    public void SignIn_ReadsTheProfileAndFollowsTheStatusToMenu()
    {
        // With the starting screen at s[0], these tests read the result of SignIn at s[2].
        string[] s = Run(SignIn);
        Assert.Contains("scene: Menu", s[2]);
        Assert.Contains("username: Ann", s[2]);
    }

    [Fact]
    public void Menu_ShowsCoinsAndLoadsTheBanner()
    {
        string[] s = Run(SignIn);
        // Coins after sign-in are 100, which RuleTests relies on when a 109 buy-in is refused.
        Assert.Contains("venty: 100", s[2]);
        Assert.Contains("banner: YOUR_ADMOB_BANNER_UNIT_ID", s[2]);
    }

    [Fact]
    public void MatchRequest_WritesMatchmakingForBuyinAndTicket()
    {
        // Snapshots map as s[3] VS, s[4] Buyin, s[5] first read, s[6] Ticket, s[7] second read,
        // s[8] BackToMenu.
        string[] s = Run(SignIn.Concat(new[] { "VS vsKeeper", "Buyin 33", "get matchmaking/u1", "Ticket t7", "get matchmaking/u1", "BackToMenu" }).ToArray());
        Assert.Contains("buyinPanel/vsText: vsKeeper", s[3]);
        Assert.Contains("spinnerPanel", s[4]);
        // StartsWith compares the whole prefix, so key order matters; keys appear alphabetically.
        Assert.StartsWith("{\"buyin\":33,\"isTicket\":false,\"mid\":\"\",\"ticketId\":\"\",\"uid\":\"u1\",\"vs\":\"vsKeeper\"}", s[5]);
        // Ticket rewrites the same path, keeping buyin 33 but setting isTicket true and ticketId
        // t7 where the first write had false and an empty id.
        Assert.StartsWith("{\"buyin\":33,\"isTicket\":true,\"mid\":\"\",\"ticketId\":\"t7\"", s[7]);
        Assert.Contains("menuPanel", s[8]);
        Assert.DoesNotContain("buyinPanel", s[8]);
    }

    [Fact]
    public void Rename_SavesTheTypedNameOrCancels()
    {
        // Snapshots map as s[3] ShowName, s[4] EditName, s[5] type, s[6] SaveName, s[7] read, s[8]
        // ShowName again, s[9] CancelName.
        string[] s = Run(SignIn.Concat(new[] { "ShowName", "EditName", "type Zoe", "SaveName", "get changeName/u1", "ShowName", "CancelName" }).ToArray());
        Assert.Contains("namePanel/nameText: Ann", s[3]);
        Assert.Contains("namePanel/nameInput: Ann", s[4]);
        Assert.Contains("[namePanel/nameSave]", s[4]);
        // The written value is the typed name as a JSON string, and the same snapshot already
        // shows the new username.
        Assert.StartsWith("\"Zoe\"", s[7]);
        Assert.Contains("username: Zoe", s[7]);
        Assert.Contains("namePanel/nameText: Zoe", s[8]);
        Assert.DoesNotContain("namePanel", s[9]);
    }

    [Fact]
    public void SignOut_GoesToSigninAndStopsFollowingTheStatus()
    {
        string[] s = Run(SignIn.Concat(new[] { "Signout", "set users/u1/status 'Menu:Hello'" }).ToArray());
        Assert.Contains("scene: Signin", s[3]);
        // While signed in, a 'Menu:' status raises the popup (see the status test), so its absence
        // shows the status is no longer followed.
        Assert.DoesNotContain("popupPanel", s[4]);
    }

    [Fact]
    public void Status_RoutesToPopupWaitingMatchedAndPlay()
    {
        // Snapshots map s[3] to the Menu status through s[13] for the Shoots entry sent after the
        // 'None' status.
        string[] s = Run(SignIn.Concat(new[]
        {
            "set users/u1/status 'Menu:Try again later'", "HidePopupMessage", "get toMenu/u1", "set users/u1/status 'm9'",
            "set users/u1/matches/next " + Match("vsKeeper"), "set users/u1/status 'Matched'",
            "set users/u1/matches/current " + Match("vsKeeper"), Shoots(0, "", "u1"), "set users/u1/status 'Playing'",
            "set users/u1/status 'None'", Shoots(1, "u1", "u1")
        }).ToArray());
        // Text after "Menu:" becomes the popup message.
        Assert.Contains("popupPanel/message: Try again later", s[3]);
        Assert.DoesNotContain("popupPanel", s[4]);
        // Hiding the popup writes the string "true" to toMenu.
        Assert.StartsWith("\"true\"", s[5]);
        Assert.Contains("scene: Waiting", s[6]);
        Assert.Contains("scene: Matched", s[8]);
        Assert.Contains("scene: Play", s[11]);
        Assert.Contains("scene: Menu", s[13]);
        // A Shoots update arriving after play has ended must not put an exception into the
        // snapshot.
        Assert.DoesNotContain("Exception", s[13]);
    }

    [Fact]
    public void Matched_ShowsThePosterAndWritesAgreementThenTimeout()
    {
        // s[4] is the poster; the agree timeout is read at s[8] after 29 seconds and at s[10]
        // after 30.
        string[] s = Run(Matched("Matched").Concat(new[] { "MatchAgreed", "get matchAgreed/u1", "wait 29", "get agreeTimeout/u1", "wait 1", "get agreeTimeout/u1" }).ToArray());
        Assert.Contains("heroName: Ann\nvillainName: Bob\nvillainKeeper: Kapsily-3", s[4]);
        Assert.Contains("heroStriker: Kapsily-3", s[4]);
        Assert.Contains("vsVillain1: Target-Keeper", s[4]);
        // Against vsKeeper the hero strikes and the villain keeps, so no villain striker is drawn.
        Assert.DoesNotContain("villainStriker", s[4]);
        Assert.Contains("[agree]\n[disagree]", s[4]);
        Assert.DoesNotContain("[agree]", s[5]);
        Assert.StartsWith("\"m1\"", s[6]);
        Assert.StartsWith("null", s[8]);
        Assert.StartsWith("\"m1\"", s[10]);
        // The disagree path is read at s[6], straight after MatchDisagreed.
        Assert.StartsWith("\"m1\"", Run(Matched("Matched").Concat(new[] { "MatchDisagreed", "get matchDisagreed/u1" }).ToArray())[6]);
    }

    [Fact]
    public void Kick_OffersTheStrikerButtonsAndWritesTheShot()
    {
        // Play's own steps end at s[5]; s[6] follows Shoot true and s[7] reads the shot.
        string[] s = Run(Play("Shoot true", "get shoot/u1"));
        Assert.Contains("[shootLeft]\n[shootRight]\nheroStrikerKapsily: Kapsily-3", s[5]);
        Assert.DoesNotContain("saveLeft", s[5]);
        Assert.DoesNotContain("[shoot", s[6]);
        // right comes from the Shoot argument; match m1 and villain u2 come from the match that
        // Play sets up.
        Assert.StartsWith("{\"match\":\"m1\",\"right\":true,\"shoot\":true,\"uid\":\"u1\",\"villain\":\"u2\"}", s[7]);
    }

    [Fact]
    public void KickResult_ShowsTheGoalAndScoresOncePerKick()
    {
        // Snapshots map as s[8] striker touch, s[9] goal touch, s[10] keeper touch, s[11] after
        // waiting 2 seconds.
        string[] s = Run(Kick(Shoots(1, "u2", "u2", "'striker':'u1','shoot':true,'save':false,'sets':false,", hp: 1),
            "heroStrikerKapsily ballGO", "ballGO villainGoal", "ballGO villainKeeperKapsily").Append("wait 2").ToArray());
        Assert.Contains("villainGoal: Goal-White", s[8]);
        Assert.Contains("villainGoal: Goal-Green\nheroSetsText: 0\nheroPointsText: 1", s[9]);
        Assert.Contains("heroPointsBall[0]/vx: V-Hero", s[9]);
        // A keeper touch after the goal leaves the snapshot unchanged, so one kick scores once.
        Assert.Equal(s[9], s[10]);
        Assert.Contains("villainGoal: Goal-White", s[11]);
        // After the wait the goal is white again and the villain's striker piece is shown.
        Assert.Contains("villainStrikerKapsily: Kapsily-12", s[11]);
    }

    [Fact]
    public void GameOver_ShowsThePanelAndWritesGameOver()
    {
        // A 33 buy-in splits into 30+3 and the winner gets +60, twice the 30; s[7] follows
        // GameOverButton and s[8] reads the write.
        string[] s = Run(Play(Shoots(2, "", "u1", "'gameOver':true,'winner':'u1','buyin':{'buyin':33},", hs: 2), "GameOverButton", "get gameOver/u1"));
        Assert.Contains("GOPanel\nGOPanel/GOGoldCup: Cup-Gold-Hero\nGOPanel/GOBuyin: (Buy-in 30+3)\nGOPanel/GOVenty: +60\nGOPanel/winImage\n", s[6]);
        Assert.Contains("GOPanel/videoText: Watch video to earn 11 more coins", s[6]);
        Assert.DoesNotContain("GOPanel", s[7]);
        Assert.StartsWith("\"m1\"", s[8]);
    }

    [Fact]
    public void RewardedVideo_WritesTheRewardAndGoesToMenu()
    {
        // A timeout loss on an 11 buy-in shows -11; VideoButton gives s[7], PlayVideo s[8], then
        // the reward and gameOver reads.
        string[] s = Run(Play(Shoots(2, "", "u1", "'timeOut':true,'winner':'u2','buyin':{'buyin':11},"), "VideoButton", "PlayVideo", "get rewardedVideo/u1", "get gameOver/u1"));
        Assert.Contains("GOPanel/GOVenty: -11", s[6]);
        Assert.Contains("videoPanel", s[7]);
        Assert.Contains("popupPanel/message: Thanks for watching this video. | We have rewarded you 11 coins.", s[8]);
        Assert.Contains("scene: Menu", s[8]);
        Assert.StartsWith("11", s[9]);
        Assert.StartsWith("\"m1\"", s[10]);
    }

    [Fact]
    public void PlayArt_ShowsFieldAdsPiecesAndPhotos()
    {
        string[] s = Run(Play(Shoots(0, "", "u2")));
        // Snapshots name images by file name only, so the full Photo path is reduced first.
        string photo = System.IO.Path.GetFileName(Photo);
        Assert.Contains("field: Field-1", s[5]);
        Assert.Contains("ads: " + photo, s[5]);
        Assert.Contains($"heroStrikerKapsily: Kapsily-3\nheroStrikerKapsily/avatar: {photo} x0.6", s[5]);
        // The villain striker line appears one step later, after the Shoots entry at s[6]; avatars
        // are scaled 0.6 for the hero striker and 0.8 for the villain striker.
        Assert.Contains($"villainStrikerKapsily: Kapsily-12\nvillainStrikerKapsily/avatar: {photo} x0.8", s[6]);
    }

    [Fact]
    public void GoalStatus_ShowsTheArtOrClearsIt()
    {
        // The sprite is named "Goal-" plus the status; "Blue" leaves the SpriteRenderer with no
        // sprite.
        UnityEngine.GameObject go = new UnityEngine.GameObject("goal");
        go.AddComponent<UnityEngine.SpriteRenderer>();
        Goal goal = go.AddComponent<Goal>();
        goal.SetStatus("Green");
        Assert.Equal("Goal-Green", go.GetComponent<UnityEngine.SpriteRenderer>().sprite.name);
        goal.SetStatus("Blue");
        Assert.Null(go.GetComponent<UnityEngine.SpriteRenderer>().sprite);
    }
}
