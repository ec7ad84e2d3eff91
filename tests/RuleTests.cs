/*
 * Checks the branches behind the jobs: refused buy-ins, poster buttons, roles, timeouts, kick
 * scoring, point announcements, the score display and game-over labels. It uses Host's Run and its
 * helpers with the same index rule: s[0] is the start and each later entry follows one more
 * command. Theory rows pass hero points, villain points, hero sets and villain sets (hp, vp, hs,
 * vs) into the Shoots entry.
 */
using System.Linq;
using Xunit;
using static Host;

/// <summary>The rules and branches that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void Buyin_WithTooFewCoins_OffersTheVideoInstead()
    {
        // 109 exceeds the 100 coins shown after sign-in, so Buyin opens the video panel and
        // matchmaking reads null.
        string[] s = Run(SignIn.Concat(new[] { "VS vsStriker", "Buyin 109", "get matchmaking/u1" }).ToArray());
        Assert.Contains("videoPanel", s[4]);
        Assert.StartsWith("null", s[5]);
    }

    [Fact]
    public void MatchedBtn_ShowsNoButtonsAndTimesOut_ButLeavesAnOpenPosterAlone()
    {
        // Under MatchedBtn the poster shows no buttons, yet the agree timeout is still written
        // after 30 seconds.
        string[] s = Run(Matched("MatchedBtn").Concat(new[] { "wait 30", "get agreeTimeout/u1" }).ToArray());
        Assert.Contains("scene: Matched", s[4]);
        Assert.DoesNotContain("[agree]", s[4]);
        Assert.StartsWith("\"m1\"", s[6]);
        // Switching to MatchedBtn while the Matched poster is already open keeps the buttons,
        // checked at s[5].
        Assert.Contains("[agree]", Run(Matched("Matched").Append("set users/u1/status 'MatchedBtn'").ToArray())[5]);
    }

    [Fact]
    public void VsStriker_PutsTheHeroInGoal()
    {
        string s = Run(Matched("Matched", "vsStriker"))[4];
        Assert.Contains("villainStriker: Kapsily-12", s);
        Assert.Contains("heroKeeper: Kapsily-12", s);
        Assert.Contains("vsHero1: Target-Keeper", s);
        Assert.Contains("vsVillain1: Target-Striker", s);
        Assert.DoesNotContain("heroStriker", s);
    }

    [Fact]
    public void KeeperKick_OffersTheSaveButtonsAndWritesTheSave()
    {
        // Shoots(0, "", "u2") puts the hero in goal: save buttons appear at s[6], Save false comes
        // at s[7] and the read at s[8].
        string[] s = Run(Play(Shoots(0, "", "u2"), "Save false", "get shoot/u1"));
        Assert.Contains("[saveLeft]\n[saveRight]\nheroKeeperKapsily: Kapsily-12", s[6]);
        Assert.DoesNotContain("[shoot", s[6]);
        Assert.StartsWith("{\"match\":\"m1\",\"right\":false,\"shoot\":false,\"uid\":\"u1\",\"villain\":\"u2\"}", s[8]);
    }

    [Fact]
    public void FirstAction_GetsNoButtonsAndReportsTheVillainsTimeoutUnlessTheStatusMoves()
    {
        // The villain timeout is null after 14 seconds (s[8]) and written after 15 (s[10]); in the
        // second run a later Shoots entry at s[7] keeps it null even after 16.
        string[] s = Run(Play(Shoots(0, "u1", "u2"), "wait 14", "get villainTimeout/u1", "wait 1", "get villainTimeout/u1"));
        Assert.DoesNotContain("[save", s[6]);
        Assert.StartsWith("null", s[8]);
        Assert.StartsWith("\"m1\"", s[10]);
        Assert.StartsWith("null", Run(Play(Shoots(0, "u1", "u2"), Shoots(2, "u2", "u1"), "wait 16", "get villainTimeout/u1"))[9]);
    }

    [Fact]
    public void RemovedShootsChild_StopsTheUpdates()
    {
        // After firstAction is removed, the Shoots entry at s[7] leaves the striker buttons,
        // whereas in the keeper test it brings save buttons.
        string s = Run(Play("set shoots/u1/firstAction null", Shoots(0, "", "u2")))[7];
        Assert.Contains("[shootLeft]", s);
        Assert.DoesNotContain("saveLeft", s);
    }

    /// <summary>
    /// The first row never touches the striker, so the goal stays white; in the second, a keeper
    /// touch before the goal turns it red and scores for the villain.
    /// </summary>
    [Theory]
    [InlineData("u1", "ballGO villainGoal", 0, 0, 0, false, "villainGoal: Goal-White")]
    [InlineData("u1", "heroStrikerKapsily ballGO|ballGO villainKeeperKapsily|ballGO villainGoal", 0, 1, 0, false, "villainGoal: Goal-Red|villainPointsBall[0]/vx: X-Villain")]
    [InlineData("u2", "villainStrikerKapsily ballGO|ballGO heroGoal", 0, 1, 0, false, "heroGoal: Goal-Red|villainPointsBall[0]/vx: X-Villain")]
    [InlineData("u2", "villainStrikerKapsily ballGO|ballGO heroKeeperKapsily", 4, 0, 0, false, "heroGoal: Goal-Green|heroPointsBall[3]/vx: V-Hero")]
    [InlineData("u1", "heroStrikerKapsily ballGO|ballGO villainGoal", 0, 0, 1, true, "setPointsBall/vx: Star-Hero|heroSetBall/vx: Star-Hero")]
    [InlineData("u1", "heroStrikerKapsily ballGO|ballGO villainGoal", 0, 0, 2, true, "setPointsBall/vx: Star-Hero|matchSetBall/vx: Cup-Gold-Hero")]
    public void KickResult_ColoursTheGoalAndLightsTheScorersBall(string striker, string touches, int hp, int vp, int hs, bool sets, string expected)
    {
        // Single quotes stand in for JSON quotes, and the bool is lowercased so "True" becomes
        // true.
        string more = $"'striker':'{striker}','shoot':true,'save':false,'sets':{sets.ToString().ToLower()},";
        string s = Run(Kick(Shoots(1, "u2", "u1", more, hp, vp, hs), touches.Split('|'))).Last();
        Assert.All(expected.Split('|'), line => Assert.Contains(line, s));
    }

    /// <summary>
    /// Rows trace like this: 4-4 gives Deuce, 5-4 gives set point and advantage for the hero, and
    /// 4-2 with one hero set gives match point.
    /// </summary>
    [Theory]
    [InlineData(1, 0, 0, 0, "")]
    [InlineData(4, 4, 0, 0, "Deuce")]
    [InlineData(5, 4, 0, 0, "Set Point and Advantage  | Ann")]
    [InlineData(4, 5, 0, 1, "Match Point and Advantage  | Bob")]
    [InlineData(4, 2, 1, 0, "Match Point | Ann")]
    [InlineData(2, 4, 0, 0, "Set Point | Bob")]
    public void NextKick_AnnouncesDeuceAdvantageSetAndMatchPoint(int hp, int vp, int hs, int vs, string expected)
    {
        string more = "'striker':'u1','shoot':true,'save':false,'sets':false,";
        string s = Run(Kick(Shoots(1, "u2", "u1", more, hp, vp, hs, vs), "heroStrikerKapsily ballGO", "ballGO villainGoal").Append("wait 2").ToArray()).Last();
        // Substring(22) removes the 22-character "matchPanel/matchText: " prefix; a missing line
        // counts as empty, and two such lines make SingleOrDefault throw.
        Assert.Equal(expected, s.Split('\n').Where(l => l.StartsWith("matchPanel/matchText: ")).Select(l => l.Substring(22)).SingleOrDefault() ?? "");
    }

    /// <summary>
    /// At 5-4 the hero lights ball [3] but not ball [0]; two villain sets show the villain's cup.
    /// </summary>
    [Theory]
    [InlineData(5, 4, 1, 0, "heroPointsBall[3]/vx: V-Hero|heroSetBall/vx: Star-Hero", "heroPointsBall[0]")]
    [InlineData(2, 1, 0, 2, "heroPointsBall[1]/vx: V-Hero|villainPointsBall[0]/vx: X-Villain|matchSetBall/vx: Cup-Gold-Villain", "heroPointsBall[2]/vx")]
    public void Score_ShowsPointsSetsAndTheCup(int hp, int vp, int hs, int vs, string expected, string absent)
    {
        // s[6] is the snapshot after the Shoots entry that Play follows.
        string s = Run(Play(Shoots(0, "", "u1", "", hp, vp, hs, vs)))[6];
        Assert.All(expected.Split('|'), line => Assert.Contains(line, s));
        Assert.DoesNotContain(absent, s);
    }

    /// <summary>
    /// Stakes double for the winner (10+1 gives +20, 50+5 gives +100, 100+9 gives +200), while 20
    /// shows +0 and no buy-in label; a loser shows minus the whole buy-in.
    /// </summary>
    [Theory]
    [InlineData(11, "u1", "GOPanel/GOBuyin: (Buy-in 10+1)\nGOPanel/GOVenty: +20\nGOPanel/winImage")]
    [InlineData(55, "u1", "GOPanel/GOBuyin: (Buy-in 50+5)\nGOPanel/GOVenty: +100")]
    [InlineData(109, "u1", "GOPanel/GOBuyin: (Buy-in 100+9)\nGOPanel/GOVenty: +200")]
    [InlineData(20, "u1", "GOPanel/GOGoldCup: Cup-Gold-Hero\nGOPanel/GOVenty: +0")]
    [InlineData(33, "u2", "GOPanel/GOGoldCup: Cup-Gold-Villain\nGOPanel/GOBuyin: (Buy-in 30+3)\nGOPanel/GOVenty: -33\nGOPanel/loseImage\nGOPanel/videoText: Watch video to get 11 coins")]
    public void GameOver_LabelsTheBuyinAndTheCoinsWonOrLost(int buyin, string winner, string expected)
    {
        // Doubled braces emit literal braces inside the interpolated string.
        string s = Run(Play(Shoots(2, "", "u1", $"'gameOver':true,'winner':'{winner}','buyin':{{'buyin':{buyin}}},")))[6];
        Assert.Contains(expected, s);
    }
}
