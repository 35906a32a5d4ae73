/*
 * Checks the Leveling scene through the host: taps raise the health and damage bars, boosts and
 * rewarded ads change what taps add, and the drone offers rating or an ad. Save builds a start
 * file that opens Leveling at chosen health and damage levels, with extra saved values spliced in.
 * After each run the tests read back the scores and timers the host saved, through Score and
 * HostSession.Saved. Run flattens nested command arrays, so a shared opening sequence can be
 * reused across runs.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>Leveling, its boosts, rate us and the drone, through the host.</summary>
public class LevelingTests
{
    /// <summary>A save past the last creature level with two territories conquered: the start opens Leveling.</summary>
    static string Save(int health, int damage, string floats = "", string ints = "", string strings = "")
    {
        // The extra ints text goes straight after the damage level, so it must start with a comma,
        // for example ",\"PLAYER_PREFS_RATE_US\":2". The floats and strings text fills an empty
        // object as it stands, so it has no leading comma.
        return "{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8,\"mapSaveboar\":1,\"mapSavebull\":1,\"PLAYER_PREFS_LEVEL_HEALTH\":" + health
            + ",\"PLAYER_PREFS_LEVEL_DAMAGE\":" + damage + ints + "},\"floats\":{" + floats + "},\"strings\":{" + strings + "}}";
    }

    static float Score(HostSession host, string stat)
    {
        // Scores are saved as floats and parsed with the invariant culture, so "3.2" reads the
        // same whatever the machine's locale. A key missing from the save makes Saved return null.
        return float.Parse(host.Saved("PLAYER_PREFS_SCORE_" + stat), System.Globalization.CultureInfo.InvariantCulture);
    }

    static string[] Repeat(string command, int times)
    {
        // Gives an array that Run flattens into that many copies of the same command.
        return Enumerable.Repeat(command, times).ToArray();
    }

    static string Run(HostSession host, params object[] commands)
    {
        // Each argument must be a string or a string array. An array is spliced in element by
        // element, so open plus "click btnRate" becomes four commands.
        string output = host.Run(commands.SelectMany(c => c as string[] ?? new[] { (string)c }).ToArray());
        Assert.DoesNotContain("Exception", output);
        return output;
    }

    [Fact]
    public void TapsRaiseTheBarsAndLevelUpPastTheThresholdUpToMax()
    {
        using (var host = new HostSession())
        {
            // Health 19 of 20, damage 30 of 30 at level 3 (the top level is 4).
            host.WritePrefs(Save(1, 3, "\"PLAYER_PREFS_SCORE_HEALTH\":19,\"PLAYER_PREFS_SCORE_DAMAGE\":30"));
            // Show 1 follows the first health tap (19 to 20), show 2 the second health tap (21),
            // and show 3 the damage tap (31 at damage level 3). The last two taps come after every
            // show and are seen only in the saved scores.
            string output = Run(host, "wait 1", "tap PanelClickHealth 100 100", "show",
                "tap PanelClickHealth 100 100", "show", "tap PanelClickDamage 100 100", "show",
                "tap PanelClickHealth 100 100", "tap PanelClickDamage 100 100", "quit");
            string[] shows = output.Split("scene: ");
            // 20 of 20 is not past the threshold.
            Assert.Contains("LevelingView/txtBarHealth: 1\n", shows[1]);
            Assert.DoesNotContain("Level UP!", shows[1]);
            // 21 passes the threshold of 20, so health goes from level 1 to 2.
            Assert.Contains("LevelingView/levelupText: Health Level UP!\n", shows[2]);
            Assert.Contains("LevelingView/txtBarHealth: 2\n", shows[2]);
            Assert.Contains("LevelingView/levelupText: Damage Level UP!\n", shows[3]);
            // Damage level 3 plus one level is 4, the top level, so the bar reads Max instead of a
            // number.
            Assert.Contains("LevelingView/txtBarDamage: Max\n", shows[3]);
            // Each level-up logs its own stat's event once, with the new level.
            Assert.Equal(new[] { "GameAnalytics: EVENT_LEVEL_HEALTH:2 1", "GameAnalytics: EVENT_LEVEL_DAMAGE:4 1" },
                output.Split('\n').Where(line => line.StartsWith("GameAnalytics: EVENT_LEVEL_")));
            // The bars restart: one tap after the level-up, none counted at Max.
            Assert.Equal(1, Score(host, "HEALTH"));
            // Damage is at Max, so the last damage tap adds nothing and the score stays at 0.
            // Health reads 1, not 2, so the overshoot past 20 is not carried into the next level.
            Assert.Equal(0, Score(host, "DAMAGE"));
        }
    }

    [Fact]
    public void BoostsMultiplyTapsAddScoreAndWaitOutTheirCooldownsAndTheAdGrantsFourHours()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(Save(2, 2));
            // The health boost is clicked, then one boosted tap, then the auto damage boost. After
            // 11 s a plain tap is expected. The ad boost is then bought and its window reopened 2
            // s later.
            string output = Run(host, "wait 1", "click boostHealth", "tap PanelClickHealth 100 100",
                "click boostDamageAuto", "show", "wait 11", "tap PanelClickHealth 100 100", "show",
                "click boostAd", "click watchButton", "wait 2", "click boostAd", "show", "click closeButton", "quit");
            string[] shows = output.Split("scene: ");
            Assert.Contains("[LevelingView/boostHealth] (off)\n", shows[1]);
            Assert.Contains("[LevelingView/boostDamageAuto] (off)\n", shows[1]);
            // About 11 s after the health boost started, its cooldown is expected to read 18.
            Assert.Contains("[LevelingView/boostHealth] (off)\nLevelingView/boostHealth/boostHealthCooldown: 18\n", shows[2]);
            Assert.Contains("Fyber: play rewarded video", output);
            // The ad grants four hours, 14400 s. One second has gone by when the window reopens,
            // so it shows 3:59:59.
            Assert.Contains("LevelingView/window/timeLeftText: 3:59:59\n", shows[3]);
            // 2 for the boosted tap, 1 after it ended, 0.1 a second of ad boost; the auto boost 1 a second for 10 s.
            Assert.InRange(Score(host, "HEALTH"), 3.1f, 3.4f);
            Assert.InRange(Score(host, "DAMAGE"), 10f, 10.4f);
            // 14400 s minus the few seconds the run lasted after the ad.
            Assert.InRange(float.Parse(host.Saved("boostAdLevelingTimeLeft")), 14390, 14399);
        }
    }

    [Fact]
    public void AdWatchedWhileTheAdBoostRunsAddsTwoHoursAndNoAdClosesTheWindowWithANotice()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(Save(1, 1, "\"boostAdLevelingTimeLeft\":3600"));
            // The first watch adds two hours to the 3600 s left. The second finds no ad and closes
            // the window with a notice. The window is reopened after 2 s.
            string output = Run(host, "wait 1", "click boostAd", "click watchButton", "click boostAd", "click watchButton",
                "show", "wait 2", "click boostAd", "show", "quit");
            string[] shows = output.Split("scene: ");
            Assert.Contains("Toast/toastText: Ooops! Your ad is not ready yet.\n", shows[1]);
            Assert.DoesNotContain("window/watchButton", shows[1]);
            // 3600 + 7200 = 10800 s is 3:00:00, so a few seconds later the timer is expected to
            // read 2:59:5x.
            Assert.Contains("LevelingView/window/timeLeftText: 2:59:5", shows[2]);
            // The range allows for up to 10 s of run time after the ad.
            Assert.InRange(float.Parse(host.Saved("boostAdLevelingTimeLeft")), 3600 + 7200 - 10, 3600 + 7200);
        }
    }

    [Fact]
    public void TimeAwayShortensCooldownsAndPaysTheAdBoostOnlyForTheTimeItCovered()
    {
        using (var host = new HostSession())
        {
            // The last leveling time is written as Unix milliseconds one hour back, so the start
            // sees 3600 s away.
            long hourAgo = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 3600 * 1000;
            // 1000 s of ad boost left pays 100 to each score: one level each, the rest dropped.
            host.WritePrefs(Save(1, 1, "\"boostAdLevelingTimeLeft\":1000,\"boostHealthCooldown\":5000,\"boostDamageCooldown\":60",
                strings: "\"PLAYER_PREFS_TIME_LEVELING\":\"" + hourAgo + "\""));
            // Nothing is tapped, so the whole change comes from the time away.
            string output = Run(host, "wait 2.5", "show", "quit");
            Assert.Contains("LevelingView/txtBarHealth: 2\n", output);
            Assert.Contains("LevelingView/txtBarDamage: 2\n", output);
            // The health boost still cools down (1400 s left) and says so; the damage one is free again.
            Assert.Contains("[LevelingView/boostHealth] (off)\nLevelingView/boostHealth/boostHealthCooldown: 139", output);
            Assert.Contains("[LevelingView/boostDamage]\n", output);
            // The hour away is longer than the 1000 s of ad boost left, so the timer is used up.
            Assert.Equal("0", host.Saved("boostAdLevelingTimeLeft"));
            // 100 added to health at level 1 (threshold 20) gives exactly one level, and the rest
            // is dropped, so the score restarts at 0.
            Assert.Equal(0, Score(host, "HEALTH"));
        }
    }

    [Fact]
    public void BoostButtonStaysOffOnTheNextVisitUntilItsCooldownEnds()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(Save(1, 1));
            // About 8 s of waits pass after the health boost, while the game leaves Leveling for
            // Map and comes back. The first show should still list the button off, and the second
            // comes 30 s later.
            string output = Run(host, "wait 1", "click boostHealth", "wait 2", "click pieButton", "wait 1", "click PieControll/map",
                "wait 2", "click pieButton", "wait 1", "click PieControll/creature", "wait 2", "show", "wait 30", "show", "quit");
            string[] shows = output.Split("scene: ");
            Assert.StartsWith("Leveling", shows[1]);
            // The cooldown still reads in the twenties after the scene change, so it kept counting
            // from the click and was not reset by the new visit.
            Assert.Contains("[LevelingView/boostHealth] (off)\nLevelingView/boostHealth/boostHealthCooldown: 2", shows[1]);
            // By the second show the cooldown is over and the button is listed with no "(off)".
            Assert.Contains("[LevelingView/boostHealth]\n", shows[2]);
        }
    }

    [Fact]
    public void RateUsDroneOpensThePanelStarsLightUpAndFiveStarsOpenTheStoreAndGrantTheTapBoosts()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(Save(3, 2, "\"PLAYER_PREFS_SCORE_DAMAGE\":25"));
            // A damage tap at damage level 2 from a score of 25 is expected to bring in the drone.
            // The drone opens the rating panel, where three stars are picked before show 2, then
            // five stars and rate. A final health tap follows, with the tap boost applied.
            string output = Run(host, "wait 1", "tap PanelClickDamage 100 100", "show", "click btnDrone", "click btnStar3", "show",
                "click btnStar5", "click btnRate", "tap PanelClickHealth 100 100", "show", "quit");
            string[] shows = output.Split("scene: ");
            Assert.Contains("[Drone/btnDrone]\n", shows[1]);
            // Picking star 3 lights stars 1 to 3 and leaves 4 and up inactive.
            Assert.Contains("[RateUsView/panelRateUs/btnStar3] imgStarActive\n[RateUsView/panelRateUs/btnStar4] imgStarInactive\n", shows[2]);
            Assert.Contains("GooglePlay: rating page", output);
            Assert.DoesNotContain("btnRate", shows[3]);
            // A five-star rating is saved as 1 in the rate-us value.
            Assert.Equal("1", host.Saved("PLAYER_PREFS_RATE_US"));
            // The tap boost doubles the tap.
            Assert.Equal(2, Score(host, "HEALTH"));
        }
    }

    [Fact]
    public void RateUsSavesOnlyFiveStarsAndDeclineAndThenNeverAsksAgain()
    {
        using (var host = new HostSession())
        {
            // Each of the runs below starts by bringing in the drone and opening the rating panel.
            string[] open = { "wait 1", "tap PanelClickDamage 100 100", "click btnDrone" };
            host.WritePrefs(Save(3, 2, "\"PLAYER_PREFS_SCORE_DAMAGE\":25"));
            // Rate with no star picked only shows a prompt and keeps the panel open. Rate after
            // four stars closes the panel.
            string output = Run(host, open, "click btnRate", "show", "click btnStar4", "click btnRate", "show", "quit");
            string[] shows = output.Split("scene: ");
            Assert.Contains("please rate first", output);
            Assert.Contains("[RateUsView/panelRateUs/btnRate]", shows[1]);
            Assert.DoesNotContain("btnRate", shows[2]);
            // Four stars close the panel but save nothing, so the panel can be offered again.
            Assert.Null(host.Saved("PLAYER_PREFS_RATE_US"));

            host.WritePrefs(Save(3, 2, "\"PLAYER_PREFS_SCORE_DAMAGE\":25"));
            // Later closes the panel without saving anything.
            Assert.DoesNotContain("btnRate", Run(host, open, "click btnLater", "show", "quit"));
            Assert.Null(host.Saved("PLAYER_PREFS_RATE_US"));

            host.WritePrefs(Save(3, 2, "\"PLAYER_PREFS_SCORE_DAMAGE\":25"));
            Assert.DoesNotContain("btnRate", Run(host, open, "click btnDecline", "show", "quit"));
            // Decline saves 2.
            Assert.Equal("2", host.Saved("PLAYER_PREFS_RATE_US"));

            // The saved 2 is passed through Save's ints text, with its leading comma.
            host.WritePrefs(Save(3, 2, "\"PLAYER_PREFS_SCORE_DAMAGE\":25", ",\"PLAYER_PREFS_RATE_US\":2"));
            // With 2 saved, the same tap no longer brings in the drone.
            Assert.DoesNotContain("[Drone/btnDrone]", Run(host, "wait 1", "tap PanelClickDamage 100 100", "show", "quit"));
        }
    }

    [Fact]
    public void LevelingDroneComesAfterItsPeriodAndATapRaisesHealthAndDamage()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(Save(1, 1));
            // The drone is absent after 38 s and present by 41 s. A click takes it away.
            string output = Run(host, "wait 38", "show", "wait 3", "show", "click btnDrone", "show", "quit");
            string[] shows = output.Split("scene: ");
            Assert.DoesNotContain("Drone/btnDrone", shows[1]);
            Assert.Contains("[Drone/btnDrone]\n", shows[2]);
            Assert.DoesNotContain("Drone/btnDrone", shows[3]);
            // 0.5% to 3% of the threshold 20, the same for both.
            Assert.InRange(Score(host, "HEALTH"), 0.1f, 0.6f);
            // The drone adds the same amount to both scores, so the two saved values match
            // exactly.
            Assert.Equal(Score(host, "HEALTH"), Score(host, "DAMAGE"));
        }
    }

    [Fact]
    public void AdDroneSaysWhenNoAdIsReadyAndOtherwisePlaysItForBothTapBoosts()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(Save(1, 1));
            // The second drone offers the ad; the window's watch button spends it first.
            string output = Run(host, "wait 81", "show", "click boostAd", "click watchButton", "click btnDrone", "show",
                "wait 80", "click btnDrone", "show", "quit");
            string[] shows = output.Split("scene: ");
            // The drone offering the ad is expected to show the offer text.
            Assert.Contains("[Drone/btnDrone]\nDrone/txtOffer: Watch the ad to get a boost!\n", shows[1]);
            // The ad was already spent through the boost window, so the drone only shows the no-ad
            // notice.
            Assert.Contains("Toast/toastText: Ooops! Your ad is not ready yet.\n", shows[2]);
            // The next drone's ad starts both tap boosts, so both buttons are listed off.
            Assert.Contains("[LevelingView/boostHealth] (off)\n", shows[3]);
            Assert.Contains("[LevelingView/boostDamage] (off)\n", shows[3]);
        }
    }
}
