/*
 * Drives a game host through scripted commands and checks its printed output and saved preferences
 * for the war, its drone, the boss fight and ragnarok. Each test seeds preferences with Prefs,
 * runs one command script through HostSession.Run, then asserts on the returned text and on values
 * read back with Saved. Several tests split the output on the scene header, so each piece holds
 * one "show" snapshot plus whatever was printed before the next one. Taps and Concat only build
 * scripts; no state is shared between tests, and each session is disposed by its using block.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The war, its drone, the boss fight and ragnarok, entered from the map.</summary>
public class WarTests
{
    /// <summary>
    /// Forwards to MapTests.Prefs; the three arguments are comma-joined int, float and string
    /// entries in the quoted-key form the callers pass, with floats and strings empty by default.
    /// </summary>
    static string Prefs(string ints, string floats = "", string strings = "")
    {
        return MapTests.Prefs(ints, floats, strings);
    }

    static string[] Taps(string area, int count)
    {
        // Gives count identical tap commands at point 300,300 of area; a count of zero gives an
        // empty array, and a negative count makes Enumerable.Repeat throw.
        return Enumerable.Repeat("tap " + area + " 300 300", count).ToArray();
    }

    static string[] Concat(params object[] parts)
    {
        // Flattens single strings and string arrays into one script in argument order, so Taps
        // results can sit between plain commands; any other argument type fails the string cast.
        return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
    }

    [Fact]
    public void TheEnemyBarFallsWithTimeTapsAndTheFourBoostsWhileWarriorsFightThenTheBossFightBegins()
    {
        using (var host = new HostSession())
        {
            // Health and damage level 2 open all four boosts; damage 8.
            host.WritePrefs(Prefs("\"PLAYER_PREFS_LEVEL_HEALTH\":2,\"PLAYER_PREFS_LEVEL_DAMAGE\":2", "",
                "\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"bull\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"350\""));
            string output = host.Run("wait 1.2", "click closeButton", "tap map3 650 250", "wait 1.5", "show",
                "wait 1", "show", "tap WarCanvas/ClickArea 300 300", "show",
                "click boostMeteor", "wait 1", "show", "click boostWave", "wait 1", "show",
                "click boostRage", "wait 1", "show", "click boostClickAuto", "wait 1", "show",
                "wait 3", "show", "wait 8", "show", "quit");
            // With damage 8 the bar drops 8 on each passive tick: 350 to 342 after the first wait,
            // then 334, then the tap takes 8 more to 326.
            Assert.Contains("WarView/txtBarEnemy: 342/350\n", output);
            Assert.Contains("WarView/txtBarEnemy: 334/350\n", output);
            Assert.Contains("WarController/damageParent/damageTextPrefab(Clone): -8\n", output);
            Assert.Contains("WarView/txtBarEnemy: 326/350\n", output);
            // Meteor and wave take a tenth of 350 each, rage doubles the damage, auto-click hits twice a second.
            Assert.Contains("WarView/txtBarEnemy: 283/350\n", output);
            // Traced: 326 minus meteor 35 minus a tick of 8 is 283; minus wave 35 and a tick is
            // 240; rage makes the next tick 16, giving 224; then ticks of 16 plus two auto-clicks
            // of 16 remove 48, giving 176.
            Assert.Contains("WarView/txtBarEnemy: 240/350\n", output);
            Assert.Contains("WarView/txtBarEnemy: 224/350\n", output);
            Assert.Contains("WarView/txtBarEnemy: 176/350\n", output);
            // Three seconds later all four boosts are off; meteor was clicked a second before
            // wave, so its cooldown reads one lower.
            Assert.Contains("[WarView/boostClickAuto] (off)\n[WarView/boostRage] (off)\n[WarView/boostWave] (off)\nWarView/boostWave/boostWaveCooldown: 27\n[WarView/boostMeteor] (off)\nWarView/boostMeteor/boostMeteorCooldown: 26\n", output);
            // After the further 8 seconds the enemies are gone, the war-end event fires and the
            // bull becomes the boss unit walking into the fight.
            Assert.Matches(@"WarController/warriorContainer/boar_unit\(Clone\) \(fight\)\n", output);
            Assert.Matches(@"WarController/enemyContainer/bull_unit\(Clone\) \(defeat\)\n", output);
            Assert.Contains("GameAnalytics: EVENT_WAR_END:bull 1\n", output);
            Assert.Contains("BossContainer/BossController/warriorContainer/bull_unit(Clone) (walk_fight)\n", output);
            Assert.DoesNotContain("Exception", output);
        }
    }

    [Fact]
    public void AFreeDroneGivesABoostForHalfItsTimeAndAnAdDroneForAllOfIt()
    {
        using (var host = new HostSession())
        {
            // Spider (600 enemies) lasts past the second drone; drones come every 40 s, free first.
            host.WritePrefs(Prefs("\"mapSavebull\":1", "",
                "\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"spider\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"600\""));
            string output = host.Run("wait 1.2", "click closeButton", "tap map5 400 500", "wait 41", "show",
                "click btnDrone", "wait 0.5", "show", "wait 5", "show",
                "wait 34.5", "show", "click btnDrone", "wait 0.5", "show", "wait 5", "show", "quit");
            // Index 0 is everything before the first snapshot, so shows[k] starts at the k-th
            // show.
            string[] shows = output.Split("scene: War\n");
            // At 41 s the first drone is available and shows no offer text, which marks it as the
            // free one.
            Assert.Contains("[Drone/btnDrone]\n", shows[1]);
            Assert.DoesNotContain("txtOffer", shows[1]);
            Assert.Single(Regex.Matches(shows[2], @"\[WarView/boost\w+\] \(off\)"));
            // Five seconds after taking the free drone no boost is off any more, so its boost has
            // already ended.
            Assert.DoesNotContain("(off)", shows[3]);
            // Eighty seconds in, the second drone asks for an ad, and clicking it plays the
            // rewarded video.
            Assert.Contains("Drone/txtOffer: Watch the ad to get a", shows[4]);
            Assert.Contains("Fyber: play rewarded video", shows[4]);
            // The ad drone's boost is still running both 0.5 s and 5.5 s after the click.
            Assert.Single(Regex.Matches(shows[5], @"\[WarView/boost\w+\] \(off\)"));
            Assert.Single(Regex.Matches(shows[6], @"\[WarView/boost\w+\] \(off\)"));
            // With 600 enemies the war outlasts the whole script.
            Assert.DoesNotContain("EVENT_WAR_END", output);
            Assert.DoesNotContain("Exception", output);
        }
    }

    [Fact]
    public void TapsWinTheBossFightWhichGivesRelicsConquersTheTerritoryAndReturnsToTheMap()
    {
        using (var host = new HostSession())
        {
            // The spider war is over; its boss has 150 health, so 30 taps of 5 win.
            host.WritePrefs(Prefs("\"mapSavebull\":1,\"relics\":5", "",
                "\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"spider\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"0\""));
            string output = host.Run(Concat("wait 1.2", "click closeButton", "tap map5 400 500", "wait 10",
                Taps("BossContainer/ClickArea", 29), "show", Taps("BossContainer/ClickArea", 1), "show",
                "wait 4", "show", "click btnMap", "wait 1.5", "show", "quit"));
            // shows[0] covers the first 29 taps, 145 damage, which is one tap short of the 150
            // health.
            string[] shows = output.Split("scene: ");
            Assert.DoesNotContain("EVENT_BOSS_WIN", shows[0]);
            Assert.Contains("BossContainer/BossController/damageParent/damageTextPrefab(Clone): -5\n", shows[1]);
            // The thirtieth tap is printed after the first snapshot, so its hit and the win land
            // in shows[1].
            Assert.Contains("GameAnalytics: EVENT_BOSS_WIN:spider 1\n", shows[1]);
            Assert.Contains("BossContainer/BossController/damageParent/relicPrefab(Clone)/relicCount: +20\n", shows[2]);
            Assert.Contains("[BossContainer/BossView/crownWindow/btnMap]\n", shows[3]);
            Assert.StartsWith("Map\n", shows[4]);
            Assert.Contains("[MapView/scrollContent/Spider/button] (off)\n", shows[4]);
            // 5 relics held plus the 20 from the win.
            Assert.Equal("25", host.Saved("relics"));
            // The territory is saved as conquered, and rebirth becomes available after a boss win.
            Assert.Equal("1", host.Saved("mapSavespider"));
            Assert.Equal("1", host.Saved("PLAYER_PREFS_CAN_REBORN"));
            Assert.DoesNotContain("Exception", output);
        }
    }

    [Fact]
    public void RagnarokIsBoughtWithRelicsAndItsWarRunsToTheVictoryPanel()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(Prefs("\"relics\":30,\"mapSavespider\":1"));
            string output = host.Run("wait 1.2", "click closeButton", "tap map6 650 500", "wait 0.2", "click btnAttack",
                "wait 2", "tap RagnarokCanvas/ClickArea 300 300", "show", "wait 165", "show",
                "click btnAttack", "wait 1.5", "show", "quit");
            // Entering map6 with 30 relics and pressing attack starts the ragnarok war.
            Assert.Contains("GameAnalytics: EVENT_WAR_START:ragnarok 1\n", output);
            Assert.Contains("[RagnarokContainer/RagnarokCanvas/RagnarokView/boostClickAuto]\n", output);
            Assert.Contains("RagnarokContainer/RagnarokController/damageParent/damageTextPrefab(Clone): -5\n", output);
            Assert.Contains("GameAnalytics: EVENT_WAR_END:ragnarok 1\n", output);
            // After 165 s the war has ended and the crown window offers the attack button that
            // leads back to the map.
            Assert.Contains("[RagnarokContainer/RagnarokCanvas/RagnarokView/crownWindow/btnAttack]\n", output);
            Assert.Contains("[MapView/scrollContent/Ragnarok/button] (off)\n", output);
            // 30 - 20 paid + 50 won.
            Assert.Equal("60", host.Saved("relics"));
            Assert.DoesNotContain("Exception", output);
        }
        // A second session with fresh preferences.
        using (var host = new HostSession())
        {
            // A ragnarok already won when entered ends once: the next passive tick gives no second win.
            host.WritePrefs(Prefs("\"relics\":10,\"mapSavespider\":1", "",
                "\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"ragnarok\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"0\""));
            string output = host.Run("wait 1.2", "click closeButton", "tap map6 650 500", "wait 4", "quit");
            Assert.Single(Regex.Matches(output, "EVENT_WAR_END:ragnarok"));
            // 10 held plus the single 50-relic win gives 60; a second win would give 110.
            Assert.Equal("60", host.Saved("relics"));
        }
    }

    [Fact]
    public void WithoutTapsTheBossWinsAfterAHitEverySecondAndTheLossOpensLeveling()
    {
        using (var host = new HostSession())
        {
            // The bull boss hits 5 a second; health level 1 has 100. The fight starts about 9.5 s in.
            host.WritePrefs(Prefs("", "", "\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"bull\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"0\""));
            // Traced: the fight starts about 9.5 s after the tap and 100 health falls by 5 a
            // second, so the loss comes near 29.5 s, between the first snapshot at 27 s and the
            // second at 30 s.
            string output = host.Run("wait 1.2", "click closeButton", "tap map3 650 250", "wait 27", "show",
                "wait 3", "show", "wait 3", "show", "wait 3", "show", "quit");
            string[] shows = output.Split("scene: ");
            Assert.DoesNotContain("EVENT_BOSS_LOSE", shows[0]);
            Assert.Contains("GameAnalytics: EVENT_BOSS_LOSE:bull 1\n", shows[1]);
            // By the third snapshot the fight shows its loss text, and by the fourth the scene has
            // moved to leveling.
            Assert.Contains("BossContainer/BossView/bossFight: You lost\n", shows[3]);
            Assert.StartsWith("Leveling\n", shows[4]);
        }
    }

    [Fact]
    public void TimeAwayCutsCooldownsAndHurtsOnlyAWarAlreadyBegun()
    {
        using (var host = new HostSession())
        {
            // A war never hit keeps its enemies; the rage cooldown ran out while away.
            host.WritePrefs(Prefs("", "\"boostRageCooldown\":25",
                "\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"bull\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"350\",\"PLAYER_PREFS_TIME_WAR\":\"" + MapTests.Ago(30) + "\""));
            // The bar is only 5 lower after entering, so time away did no damage to a war at its
            // full population.
            string untouched = host.Run("wait 1.2", "click closeButton", "tap map3 650 250", "wait 1.5", "show", "quit");
            Assert.Contains("[WarView/boostRage]\n", untouched);
            Assert.Contains("WarView/txtBarEnemy: 345/350\n", untouched);

            // Without time away the cooldown holds the boost.
            host.WritePrefs(Prefs("", "\"boostRageCooldown\":25",
                "\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"bull\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"350\""));
            string held = host.Run("wait 1.2", "click closeButton", "tap map3 650 250", "wait 1.5", "show", "click boostRage", "wait 1", "show", "quit");
            // The click is refused: the button stays off with its cooldown down by one second, and
            // no boost event is sent.
            Assert.Contains("[WarView/boostRage] (off)\nWarView/boostRage/boostRageCooldown: 24\n", held);
            Assert.DoesNotContain("EVENT_BOOST_CLICK", held);

            // A war already begun loses up to 18 h of damage: here all of it, so it ends at once.
            host.WritePrefs(Prefs("", "",
                "\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"bull\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"349\",\"PLAYER_PREFS_TIME_WAR\":\"" + MapTests.Ago(30) + "\""));
            string ended = host.Run("wait 1.2", "click closeButton", "tap map3 650 250", "wait 0.5", "show", "quit");
            Assert.Contains("GameAnalytics: EVENT_WAR_END:bull 1\n", ended);
            // The war ends on entry and the boss-fight text starts out empty.
            Assert.Contains("WarView/bossFight: \n", ended);
        }
    }

    [Fact]
    public void ABoostActsOnceAtItsLevelThenWaitsOutItsCooldown()
    {
        using (var host = new HostSession())
        {
            // Meteor level 2: 0.15 of the population, cooldown 25 s. Rage doubles damage for 10 s.
            host.WritePrefs(Prefs("\"mapSavebull\":1,\"PLAYER_PREFS_LEVEL_DAMAGE\":2,\"boostMeteorLevel\":2", "",
                "\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"spider\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"600\""));
            // The second meteor click in the same step is ignored while the first is cooling down.
            string output = host.Run("wait 1.2", "click closeButton", "tap map5 400 500", "wait 1.5",
                "click boostMeteor", "click boostMeteor", "wait 1", "show", "click boostRage", "tap WarCanvas/ClickArea 300 300", "show",
                "wait 11", "tap WarCanvas/ClickArea 300 300", "show", "wait 10", "show", "wait 4", "show", "quit");
            string[] shows = output.Split("scene: War\n");
            Assert.Single(Regex.Matches(output, "EVENT_BOOST_CLICK:boostMeteor"));
            // Traced: 600 times 0.15 is 90, and two passive ticks of 8 take 16 more, so 600 minus
            // 106 gives 494.
            Assert.Contains("WarView/txtBarEnemy: 494/600\n", shows[1]);
            Assert.Contains("damageTextPrefab(Clone): -16\n", shows[2]);
            // Eleven seconds later rage has ended and a tap is back to 8.
            Assert.Contains("damageTextPrefab(Clone): -8\n", shows[3]);
            Assert.DoesNotContain("-16", shows[3]);
            // Meteor was clicked about 22 s before this snapshot, inside its 25 s cooldown; four
            // seconds later it is available again.
            Assert.Contains("[WarView/boostMeteor] (off)\n", shows[4]);
            Assert.Contains("[WarView/boostMeteor]\n", shows[5]);
        }
    }
}
