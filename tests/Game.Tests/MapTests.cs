/*
 * Checks the Map scene from saves at creature level 8: population growth per second and while
 * away, the rewarded ad that doubles the idle gain, attacks on territories and the relic cost.
 * Prefs builds the save text and Ago builds the time stamp the game stores, so a test can put the
 * last visit any number of hours back. Some tests run the host twice on one save folder, so the
 * second run starts from what the first one saved on quit. Population totals are checked to the
 * unit, which works only while the commands keep the number of one-second ticks fixed.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Map population, territories and the region mask, from a save past the last creature level.</summary>
public class MapTests
{
    /// <summary>A save as a former run leaves it: {"ints":{..},"floats":{..},"strings":{..}}.</summary>
    internal static string Prefs(string ints, string floats = "", string strings = "")
    {
        // The ints text is joined with a comma only when it is not empty. Prefs("") gives just the
        // creature level.
        return "{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8" + (ints == "" ? "" : "," + ints) + "},\"floats\":{" + floats + "},\"strings\":{" + strings + "}}";
    }

    /// <summary>A time stamp as the game saves it: milliseconds since 1970, so many hours ago.</summary>
    internal static string Ago(double hours)
    {
        // Ago(30) gives now minus 108000000 ms, as a decimal string.
        return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds - (long)(hours * 3600000)).ToString();
    }

    [Fact]
    public void PopulationGrowsEachSecondAddsTimeAwayAndTheAdDoublesTheIdleGainOnce()
    {
        using (var host = new HostSession())
        {
            // 30 h away count as 18 h: 64800 s at 2 per second (the start territory).
            host.WritePrefs(Prefs("", "", "\"PLAYER_PREFS_POPULATION_COUNT\":\"1000\",\"PLAYER_PREFS_TIME_POPULATION\":\"" + Ago(30) + "\""));
            // The ad window shows on start. One tick passes by the first show, three by the
            // second, and four after the ad.
            string first = host.Run("wait 1.2", "show", "wait 2", "show", "click watchButton", "wait 1", "show", "quit");
            // 30 h away count as 18 h: 64800 s at 2 per second.
            Assert.Contains("MapView/windowWatchAd/txtIdlePopulation: 129600\n", first);
            // 1000 + 129600 + 2 for the one tick before the show.
            Assert.Contains("MapView/txtPopulation: 130602\n", first);
            Assert.Contains("MapView/txtPopulation: 130606\n", first);
            Assert.Contains("Fyber: play rewarded video", first);
            // The ad doubles the idle gain, and the button then turns off so it cannot be used
            // again.
            Assert.Contains("MapView/windowWatchAd/txtIdlePopulation: 259200\n", first);
            Assert.Contains("[MapView/windowWatchAd/watchButton] (off)\n", first);
            // 130606 + 129600 (the idle gain a second time) + 2 for one more tick.
            Assert.Contains("MapView/txtPopulation: 260208\n", first);
            Assert.DoesNotContain("Exception", first);

            // The quit saved the time; the next start adds the seconds away since then.
            var away = System.Diagnostics.Stopwatch.StartNew();
            // This sleep is real time between runs, and it is what the second run counts as time
            // away.
            System.Threading.Thread.Sleep(2000);
            string second = host.Run("wait 0.5", "show", "quit");
            int idle = int.Parse(Regex.Match(second, @"txtIdlePopulation: (\d+)\n").Groups[1].Value);
            // At 2 per second the idle gain must be at least 4 for 2 s. The upper bound allows one
            // extra second per second measured.
            Assert.InRange(idle, 4, 2 * ((int)away.Elapsed.TotalSeconds + 1));
            Assert.Contains("[MapView/windowWatchAd/watchButton]\n", second);
        }
    }

    [Fact]
    public void TerritoriesShowPreviewsAndAttackPaysOrGivesANotice()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(Prefs("", "", "\"PLAYER_PREFS_POPULATION_COUNT\":\"125\""));
            // With 125 population the ad window is closed first. map3 is tapped and attacked, then
            // hidden map5 and own map1 are tapped, the own preview is closed, and map2 is
            // attacked.
            string first = host.Run("wait 1.2", "click closeButton",
                "tap map3 650 250", "wait 0.2", "show", "click btnAttack", "show",
                "tap map5 400 500", "wait 0.2", "show",
                "tap map1 150 250", "wait 0.2", "show", "click btnPreviewSelf",
                "tap map2 400 250", "wait 0.2", "click btnAttack", "wait 0.5", "show", "quit");
            // map3 is expected to show a preview population of 350 and a shortfall of -130.
            Assert.Contains("MapView/panelPreview/txtPreviewPopulation: 350\nMapView/panelPreview/txtPopulationNeed: -130\n", first);
            Assert.Contains("Toast/toastText: Not enough population!\n", first);
            // The hidden spider territory (map5) opens nothing; the conquered start opens the own preview.
            string afterHidden = first.Split("scene: Map\n")[3];
            // Index 3 is the piece after the third Map show, the one that follows the tap on map5.
            Assert.DoesNotContain("panelPreview", afterHidden);
            // Index 4 follows the tap on map1, the start territory.
            Assert.Contains("[MapView/panelPreviewSelf/btnPreviewSelf]\n", first.Split("scene: Map\n")[4]);
            // The map2 attack starts a war with walrus and opens War.
            Assert.Contains("GameAnalytics: EVENT_WAR_START:walrus 1\n", first);
            Assert.Contains("scene: War\n", first);
            Assert.DoesNotContain("Exception", first);

            // 125 + 2 ticks - 120 paid; a second attack is refused while the war runs, and its own
            // territory leads back into it.
            string second = host.Run("wait 0.5", "show", "click closeButton",
                "tap map4 150 500", "wait 0.2", "click btnAttack", "show",
                "tap map2 400 250", "wait 0.5", "show", "quit");
            // 125 + 2 ticks of 2 - 120 paid for the attack = 9.
            Assert.Contains("MapView/txtPopulation: 9\n", second);
            // A second attack, on map4, is refused while the war runs. Tapping map2 again leads
            // back into War without logging a new start.
            Assert.Contains("Toast/toastText: You have already one active war!\n", second);
            Assert.Contains("scene: War\n", second);
            Assert.DoesNotContain("EVENT_WAR_START", second);
        }
    }

    [Fact]
    public void ATapOnATransparentPixelOfATerritoryDoesNotSelectIt()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(Prefs(""));
            // The same territory is tapped twice: first at a point the test expects to miss, then
            // at one that selects it.
            string output = host.Run("wait 1.2", "click closeButton", "tap map2 305 155", "wait 0.2", "show",
                "tap map2 400 160", "wait 0.2", "show", "quit");
            // The missed tap is reported by name and opens no preview.
            Assert.Contains("tap missed map2\n", output);
            Assert.DoesNotContain("panelPreview", output.Split("scene: Map\n")[1]);
            // Only the second tap opens map2's preview.
            Assert.Contains("MapView/panelPreview/txtPreviewPopulation: 300\n", output.Split("scene: Map\n")[2]);
            Assert.DoesNotContain("Exception", output);
        }
    }

    [Fact]
    public void GrowthRateSumsExtraAndConqueredRatesAndABoostDoublesItWhileItLasts()
    {
        using (var host = new HostSession())
        {
            // 1 extra + 2 start + 2 bull = 5 per second, doubled for the 2 boosted seconds.
            host.WritePrefs(Prefs("\"mapSavebull\":1", "\"PREFS_ADDITIONAL_PPS\":1,\"boostMapPopulationTimeLeft\":2", "\"PLAYER_PREFS_POPULATION_COUNT\":\"1000\""));
            // Rate 1 extra + 2 start + 2 bull = 5, doubled to 10 for the 2 boosted seconds. The
            // three shows come after ticks 1, 2 and 3.
            string ticking = host.Run("wait 1.2", "show", "wait 1", "show", "wait 1", "show", "quit");
            Assert.Contains("MapView/txtPopulation: 1010\n", ticking);
            Assert.Contains("MapView/txtPopulation: 1020\n", ticking);
            // 1020 + 5: the boost has run out by the third tick.
            Assert.Contains("MapView/txtPopulation: 1025\n", ticking);

            // Boost time left while away adds the rate once more for that part of the time away.
            host.WritePrefs(Prefs("", "\"boostMapPopulationTimeLeft\":100", "\"PLAYER_PREFS_POPULATION_COUNT\":\"1000\",\"PLAYER_PREFS_TIME_POPULATION\":\"" + Ago(30) + "\""));
            // With 100 s of boost left, the 30 h away (capped at 64800 s at 2 per second) are
            // added.
            string away = host.Run("wait 1.2", "show", "quit");
            Assert.Contains("MapView/windowWatchAd/txtIdlePopulation: 129600\n", away);
            // 1000 + 129600 + 100 s x 2 of boost + 2 for one tick = 130802. The window's figure
            // leaves the boost part out.
            Assert.Contains("MapView/txtPopulation: 130802\n", away);
            // The time away used up the boost.
            Assert.Equal("0", host.Saved("boostMapPopulationTimeLeft"));
        }
    }

    [Fact]
    public void RagnarokIsRefusedWhileRelicsFallShortOfItsCost()
    {
        using (var host = new HostSession())
        {
            // 19 relics with spider conquered; map6 is then tapped and attacked.
            host.WritePrefs(Prefs("\"relics\":19,\"mapSavespider\":1"));
            string output = host.Run("wait 1.2", "click closeButton", "tap map6 650 500", "wait 0.2", "show",
                "click btnAttack", "wait 0.5", "show", "quit");
            // map6 is expected to show a shortfall of -20 with 19 relics.
            Assert.Contains("MapView/panelPreview/txtPopulationNeed: -20\n", output);
            Assert.DoesNotContain("scene: War", output);
            Assert.DoesNotContain("EVENT_WAR_START", output);
            // The refused attack leaves the relics as they were.
            Assert.Equal("19", host.Saved("relics"));
        }
    }
}
