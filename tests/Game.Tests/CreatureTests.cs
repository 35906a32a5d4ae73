/*
 * Each test opens a HostSession, may seed saved preferences as JSON through WritePrefs, runs a
 * script of text commands and asserts on the transcript that Run returns. Cmd expands tap counts
 * into repeated tap commands. Values pulls the numbers printed after a label, so score sequences
 * can be compared in order. Transcripts are split on "scene: ", so element 1 is the first show
 * dump and element 0 is whatever came before it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The Creature scene: taps, combo, evolve, drone, share, achievements.</summary>
public class CreatureTests
{
    /// <summary>
    /// Cmd repeats this command for every integer part of a script.
    /// </summary>
    const string Tap = "tap btnClickArea 100 100";

    /// <summary>Commands in order; a number n stands for n taps on the creature.</summary>
    static string[] Cmd(params object[] parts)
    {
        // An int becomes that many Tap commands and anything else is cast to string, so a part of
        // another type throws. For example, Cmd("show", 2) gives show, Tap, Tap.
        return parts.SelectMany(p => p is int n ? Enumerable.Repeat(Tap, n) : new[] { (string)p }).ToArray();
    }

    static int[] Values(string output, string label)
    {
        // Only whole numbers followed directly by a newline match. A label that shows text, such
        // as TAP ME, is skipped, and the array holds just the numeric readings in output order.
        return Regex.Matches(output, label + @": (\d+)\n").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
    }

    [Fact]
    public void TapsLowerTheScoreAndRaiseTheComboTierWhichDecays()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs("{\"floats\":{\"PLAYER_PREFS_SCORE:0\":500}}");
            // Six dumps are taken: one before any tap, one after each batch of 8, 8, 8 and 16
            // taps, and one after 4 idle seconds. The tier is expected to rise one step per batch
            // to 5X and fall back to 1X after the wait.
            string output = host.Run(Cmd("wait 1", "show", 8, "show", 8, "show", 8, "show", 16, "show", "wait 4", "show", "quit"));
            Assert.DoesNotContain("Exception", output);
            int[] scores = Values(output, "GameView/txtScore");
            Assert.Equal(500, scores[0]);
            // Only the first five readings are compared, and each must be below the previous one.
            // The reading after the idle wait is not checked.
            for (int i = 1; i < 5; i++)
            {
                Assert.True(scores[i] < scores[i - 1]);
            }
            Assert.Equal(new[] { "1X", "2X", "3X", "4X", "5X", "1X" },
                Regex.Matches(output, @"GameView/txtBoost: (\dX)").Select(m => m.Groups[1].Value));
        }
    }

    [Fact]
    public void EvolvingLevelByLevelReachesEvolutionAndTheLastCreatureOpensMap()
    {
        // The loop below adds five rounds of 50 taps and an evolve press, one for each level from
        // 2 to 6. After them the dump is expected in Evolution, where bull is picked.
        var play = new List<object> { "wait 1", 20, "wait 0.5", "show", 3, "click btnEvolution", "wait 1", "show", "click btnEvolution", "wait 0.1", "show" };
        for (int level = 2; level <= 6; level++)
        {
            play.AddRange(new object[] { 50, "wait 1", "click btnEvolution", "wait 1" });
        }
        play.AddRange(new object[] { "show", "click scrollViewContent/bull", "wait 4.1", "show", 60, "wait 1", "show", "quit" });
        using (var host = new HostSession())
        {
            string output = host.Run(Cmd(play.ToArray()));
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("GameView/txtScore: TAP ME\nGameView/txtBoost: EVOLUTE IT\n", output);
            // Taps while the evolve button waits change nothing; the press brings the worm at 25,
            // and the button counts as a tap again.
            Assert.Contains("GameView/txtScore: 25\nGameView/txtBoost: 1X\n[GameView/btnEvolution]\n", output);
            Assert.Contains("GameView/txtScore: 24\n", output);
            string[] scenes = Regex.Matches(output, @"scene: (\w+)").Select(m => m.Groups[1].Value).ToArray();
            // There is one scene name per show: three in Creature around the first evolve,
            // Evolution after the loop, Creature after picking bull, and Map after the last 60
            // taps.
            Assert.Equal(new[] { "Creature", "Creature", "Creature", "Evolution", "Creature", "Map" }, scenes);
            // After bull is picked, Creature is expected to start again at a score of 50.
            Assert.Contains("scene: Creature\n[GameView/btnClickArea]\nGameView/txtScore: 50\n", output);

            // A second Run on the same host is expected to open in Map, so the reached state
            // carries over between runs.
            Assert.Contains("scene: Map\n", host.Run("wait 1", "show", "quit"));
        }
    }

    [Fact]
    public void EvolveButtonCountsAsATapUntilTheScoreIsGone()
    {
        using (var host = new HostSession())
        {
            // Each press on a fresh save is expected to count as one tap and leave 18. No
            // EVENT_LEVEL_END may be logged while score remains.
            string output = host.Run("wait 1", "click btnEvolution", "click btnEvolution", "wait 1", "show", "quit");
            Assert.Contains("GameView/txtScore: 18\nGameView/txtBoost: 1X\n[GameView/btnEvolution]\n", output);
            Assert.DoesNotContain("EVENT_LEVEL_END", output);
        }
    }

    [Fact]
    public void DronesComeEveryTwentySecondsFreeOnesTakeAShareAndAdOnesGiveABoost()
    {
        const string level4 = "{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":4}}";
        using (var host = new HostSession())
        {
            host.WritePrefs(level4);
            // Dumps at 19 s and 20.5 s bracket the drone's 20 s arrival. This first drone carries
            // no ad offer, and the score is read right after the click and again 4 s later.
            string output = host.Run("wait 19", "show", "wait 1.5", "show", "click btnDrone", "show", "wait 4", "show", "quit");
            Assert.DoesNotContain("Exception", output);
            string[] shows = output.Split("scene: ");
            Assert.DoesNotContain("[Drone/btnDrone]", shows[1]);
            Assert.Contains("[Drone/btnDrone]\n", shows[2]);
            Assert.DoesNotContain("Drone/txtOffer", shows[2]);
            // 35 less 2 to 5 % of 35 at once, then as much again through the particles.
            int[] scores = Values(output, "GameView/txtScore");
            // 2 % of 35 is 0.7 and 5 % is 1.75, leaving 34.3 or 33.25, so either whole value 33 or
            // 34 is accepted.
            Assert.InRange(scores[2], 33, 34);
            Assert.InRange(scores[3], 31, scores[2] - 1);
        }
        using (var host = new HostSession())
        {
            host.WritePrefs(level4);
            // At 40.5 s the second drone has arrived, and it is expected to offer an ad boost.
            // After the rewarded video the score is read after one tap during the boost and again
            // after one tap 20 s later.
            string output = host.Run("wait 40.5", "show", "click btnDrone", "wait 0.1", "show", Tap, "show", "wait 20", Tap, "show", "quit");
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("Drone/txtOffer: Watch the ad to get a boost!\n", output);
            Assert.Contains("Fyber: play rewarded video\n", output);
            Assert.Contains("GameView/btnAdBoost/txtAdBoost: 2X\nGameView/txtScore: 35\n", output);
            // A tap takes 2 while the boost runs (with its small drain), 1 once it is over.
            Assert.Equal(new[] { 35, 35, 33, 31 }, Values(output, "GameView/txtScore"));
            // The last dump, taken after the boost has run out, must no longer show the boost
            // label.
            Assert.DoesNotContain("txtAdBoost", output.Substring(output.LastIndexOf("scene: ")));
        }
    }

    [Fact]
    public void NoDroneBelowLevelFourAndReachingItLaunchesOneAtOnce()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":3}}");
            // At level 3 no drone appears even past 20 s. Then 40 taps and an evolve press reach
            // level 4, whose first dump is expected to show a score of 35 and a drone at once.
            string output = host.Run(Cmd("wait 21", "show", 40, "wait 1", "click btnEvolution", "show", "quit"));
            string[] shows = output.Split("scene: ");
            Assert.DoesNotContain("btnDrone", shows[1]);
            Assert.Contains("GameView/txtScore: 35\n", shows[2]);
            Assert.Contains("[Drone/btnDrone]\n", shows[2]);
        }
    }

    [Fact]
    public void TheLastCreatureLevelOffersAShareOnFacebookForTenSeconds()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":7,\"PLAYER_PREFS_LEVEL_PATH:0\":2,\"PLAYER_PREFS_SELECT\":1}}");
            // The yes after the click answers the share prompt. Ten seconds later the second dump
            // must no longer list the share button.
            string output = host.Run("wait 1", "show", "click btnShare", "yes", "wait 10", "show", "quit");
            Assert.DoesNotContain("Exception", output);
            string[] shows = output.Split("scene: ");
            Assert.Contains("[GameView/btnReborn]\n[GameView/btnShare]\n", shows[1]);
            Assert.Contains("Facebook: Facebook feed share: https://play.google.com/store/apps/details?id=", output);
            Assert.Contains("postId: ", output);
            Assert.DoesNotContain("btnShare", shows[2]);
        }
        using (var host = new HostSession())
        {
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":6}}");
            // With only level 6 saved, no share button is shown.
            Assert.DoesNotContain("btnShare", host.Run("wait 1", "show", "quit"));
        }
    }

    [Fact]
    public void EachLevelUnlocksItsAchievementAndPauseInAWarSchedulesItsEnd()
    {
        using (var host = new HostSession())
        {
            // Two evolve presses from a fresh save are expected to unlock three achievements, in
            // the order 02, 03, 04. Pausing with no war saved must schedule no end notice.
            string output = host.Run(Cmd("wait 1", 25, "wait 1", "click btnEvolution", 40, "wait 1", "click btnEvolution", "wait 1", "pause", "quit"));
            Assert.DoesNotContain("Exception", output);
            Assert.Equal(new[] { "02", "03", "04" },
                Regex.Matches(output, @"GooglePlay: achievement YOUR_ACHIEVEMENT_ID_(\d+) unlocked").Select(m => m.Groups[1].Value));
            Assert.DoesNotContain("The war is over", output);
        }
        using (var host = new HostSession())
        {
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8},\"strings\":{\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"boar\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"300\"}}");
            // With a war against boar saved, pause is expected to cancel earlier notifications
            // before scheduling the war's end.
            string output = host.Run("wait 1", "pause", "resume", "wait 1");
            Assert.Contains("GooglePlay: notifications cancelled\n", output);
            // 300 enemies at the damage value 5 of damage level 1.
            Assert.Matches("GooglePlay: notification in 60 s: [^\n]*: The war is over\n", output);
        }
    }
}
