/*
 * Drives the Evolution scene and its boost shop through HostSession scripts. WritePrefs seeds the
 * level and other saved keys as JSON, and assertions read both the printed dumps and the stored
 * preferences through Saved. Tree and Shop are path prefixes of dumped objects, so Tree +
 * "fish/closePart: locked" names one slot's lock. Open adds no show, so after splitting on "scene:
 * " element 1 is the first dump of the given commands.
 */
using System.Linq;
using Xunit;

/// <summary>The evolution tree, reborn, the boost shop and friend invites.</summary>
public class EvolutionTests
{
    const string Tree = "EvolutionViewController/scrollViewContent/";
    const string Shop = "BoostUpgrade/transformUpgrade/";

    /// <summary>From the start scene through the pie menu into Evolution, then the given commands.</summary>
    static string[] Open(params string[] then)
    {
        // The route clicks pieButton and then its evolution entry, with one-second waits around
        // each click, before any of the given commands run.
        return new[] { "wait 1", "click pieButton", "wait 1", "click PieControll/evolution", "wait 1" }.Concat(then).ToArray();
    }

    [Fact]
    public void AtTheLevelWithThreeFormsAClickPicksOneAndReturnsToCreature()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":7}}");
            // The dumps fall 2.1, 3.9 and 4.1 s after the click on eagle, so the return to
            // Creature is expected between 3.9 and 4.1 s.
            string output = host.Run(Open("show", "wait 2", "click scrollViewContent/eagle", "wait 2.1", "show", "wait 1.8", "show", "wait 0.2", "show", "quit"));
            Assert.DoesNotContain("Exception", output);
            string[] shows = output.Split("scene: ");
            Assert.Contains("[" + Tree + "boar] boar_preview\n", shows[1]);
            Assert.Contains("[" + Tree + "bull] bull_preview\n", shows[1]);
            Assert.Contains("[" + Tree + "eagle] eagle_preview\n", shows[1]);
            Assert.Contains(Tree + "select/closePart: locked\n", shows[1]);
            Assert.Contains("GameAnalytics: EVENT_SELECT_BRANCH:eagle 1\n", output);
            Assert.Contains("[" + Tree + "eagle] eagle\n", shows[2]);
            Assert.DoesNotContain("select/closePart", shows[2]);
            Assert.StartsWith("Evolution\n", shows[3]);
            Assert.StartsWith("Creature\n", shows[4]);
            // Eagle is the third of boar, bull and eagle, so path 3 is saved while the level stays
            // 7.
            Assert.Equal(3, int.Parse(host.Saved("PLAYER_PREFS_LEVEL_PATH:0")));
            Assert.Equal(7, int.Parse(host.Saved("PLAYER_PREFS_LEVEL:0")));
        }
    }

    [Fact]
    public void SlotsAreLockedAboveTheLevelAndAPickedPathCannotBeChangedAgain()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":3}}");
            string output = host.Run(Open("show", "wait 2", "show", "click scrollViewContent/fish", "show", "quit"));
            string[] shows = output.Split("scene: ");
            // At level 3 every slot from fish up is expected to be locked right after opening,
            // while amoeba and worm below it are open.
            string[] locked = { "fish", "frog", "lizard", "monkey", "boar", "bull", "eagle" };
            Assert.All(locked, slot => Assert.Contains(Tree + slot + "/closePart: locked\n", shows[1]));
            Assert.DoesNotContain("amoeba/closePart", shows[1]);
            Assert.DoesNotContain("worm/closePart", shows[1]);
            // The current level's slot unlocks once its line has filled.
            Assert.DoesNotContain("fish/closePart", shows[2]);
            Assert.Contains(Tree + "frog/closePart: locked\n", shows[2]);
            // At level 3 the fish leads back to Creature.
            Assert.StartsWith("Creature\n", shows[3]);
        }
        using (var host = new HostSession())
        {
            // With path 2 (bull) already saved, bull is listed without a preview. A click on boar
            // keeps the scene in Evolution, logs no branch event and leaves the path at 2.
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":7,\"PLAYER_PREFS_LEVEL_PATH:0\":2,\"PLAYER_PREFS_SELECT\":1}}");
            string output = host.Run(Open("show", "click scrollViewContent/boar", "wait 5", "show", "quit"));
            string[] shows = output.Split("scene: ");
            Assert.Contains("[" + Tree + "boar] boar_preview\n[" + Tree + "bull]\n[" + Tree + "eagle] eagle_preview\n", shows[1]);
            Assert.DoesNotContain("select/closePart", shows[1]);
            Assert.StartsWith("Evolution\n", shows[2]);
            Assert.DoesNotContain("EVENT_SELECT_BRANCH", output);
            Assert.Equal(2, int.Parse(host.Saved("PLAYER_PREFS_LEVEL_PATH:0")));
        }
    }

    [Fact]
    public void RebornOnceOpenResetsProgressKeepsConqueredPopulationPerSecondAndLeadsToMap()
    {
        // The @ is replaced by 0 or 1 to set PLAYER_PREFS_CAN_REBORN. The rest of this save is
        // shared by both sessions.
        const string save = "{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8,\"PLAYER_PREFS_CAN_REBORN\":@,\"mapSaveboar\":1,\"mapSavespider\":1," +
            "\"PLAYER_PREFS_LEVEL_HEALTH\":3,\"PLAYER_PREFS_SELECT\":1},\"floats\":{\"PREFS_ADDITIONAL_PPS\":1}," +
            "\"strings\":{\"PLAYER_PREFS_POPULATION_COUNT\":\"5000\",\"PLAYER_PREFS_CURRENT_MAP_WAR\":\"eagle\",\"PLAYER_PREFS_ENEMY_POPULATION\":\"50\"}}";
        using (var host = new HostSession())
        {
            host.WritePrefs(save.Replace("@", "0"));
            // With reborn closed there is no reborn text, and the btReborn click is expected to
            // show the shop instead. Level and health stay as saved.
            string output = host.Run(Open("show", "click btReborn", "wait 1", "show", "quit"));
            Assert.DoesNotContain("txtReborn", output);
            Assert.Contains("[" + Shop + "btnUpgrade]", output.Split("scene: ")[2]);
            Assert.Equal(8, int.Parse(host.Saved("PLAYER_PREFS_LEVEL:0")));
            Assert.Equal(3, int.Parse(host.Saved("PLAYER_PREFS_LEVEL_HEALTH")));
        }
        using (var host = new HostSession())
        {
            host.WritePrefs(save.Replace("@", "1"));
            string output = host.Run(Open("show", "click btReborn", "wait 1", "show", "quit"));
            Assert.DoesNotContain("Exception", output);
            string[] shows = output.Split("scene: ");
            Assert.Contains("EvolutionViewController/txtReborn", shows[1]);
            // Back at the last level with the forms to pick again; the shop waits past it.
            Assert.Contains("[" + Tree + "boar] boar_preview\n", shows[2]);
            Assert.DoesNotContain("BoostUpgrade", shows[2]);
            // Reborn drops the level from 8 to 7 and health from 3 to 1. It also clears the boar
            // map save, resets the population to "100" and empties the current war.
            Assert.Equal(7, int.Parse(host.Saved("PLAYER_PREFS_LEVEL:0")));
            Assert.Equal(1, int.Parse(host.Saved("PLAYER_PREFS_LEVEL_HEALTH")));
            Assert.Equal(0, int.Parse(host.Saved("mapSaveboar")));
            Assert.Equal("100", host.Saved("PLAYER_PREFS_POPULATION_COUNT"));
            Assert.Equal("", host.Saved("PLAYER_PREFS_CURRENT_MAP_WAR"));
            // 1 kept, plus boar's 2 and spider's 4.
            Assert.Equal("7", host.Saved("PREFS_ADDITIONAL_PPS"));

            // Picking bull again at level 7 is expected to lead to Map and raise the level back to
            // 8.
            output = host.Run(Open("click scrollViewContent/bull", "wait 4.1", "show", "quit"));
            Assert.Contains("scene: Map\n", output);
            Assert.Equal(8, int.Parse(host.Saved("PLAYER_PREFS_LEVEL:0")));
        }
    }

    [Fact]
    public void TheShopSpendsRelicsOnBoostLevelsAndRefusesWhenShortOrAtTheTop()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8,\"relics\":25,\"boostWaveLevel\":3}}");
            string output = host.Run(Open("click btnUpgrade", "wait 1", "show", "click btnBoostHealth", "wait 0.2", "show",
                "click btnBoostHealth", "click btnBoostWave", "wait 0.2", "show", "quit"));
            Assert.DoesNotContain("Exception", output);
            string[] shows = output.Split("scene: ");
            // The cost label shows the price negated: 10 at health level 1 and 20 at level 2. Wave
            // level 3 is shown as the top.
            Assert.Contains(Shop + "amountOfRelics: 25\n", shows[1]);
            Assert.Contains(Shop + "btnBoostHealth/cost: -10\n" + Shop + "btnBoostHealth/level: Level:1\n", shows[1]);
            Assert.Contains(Shop + "btnBoostWave/cost: Maximum level\n" + Shop + "btnBoostWave/level: Level:3\n", shows[1]);
            Assert.Contains(Shop + "amountOfRelics: 15\n", shows[2]);
            Assert.Contains(Shop + "btnBoostHealth/cost: -20\n" + Shop + "btnBoostHealth/level: Level:2\n", shows[2]);
            // 20 for the next health level is more than 15; the wave is at its top.
            Assert.Equal(shows[2].Split('\n').Where(l => l.StartsWith(Shop)), shows[3].Split('\n').Where(l => l.StartsWith(Shop)));
            // Only the first purchase is saved: 25 - 10 = 15 relics and health level 2.
            Assert.Equal(15, int.Parse(host.Saved("relics")));
            Assert.Equal(2, int.Parse(host.Saved("boostHealthLevel")));
        }
    }

    [Fact]
    public void InvitedFriendsAddARelicEachAndACancelledRequestAddsNone()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8,\"relics\":2}}");
            // The line after each addFriends click answers the request: three ids, then cancel,
            // then an empty reply. Closing fbWindow is the last step.
            string output = host.Run(Open("click btnRelics", "show", "click addFriends", "11,22,33", "wait 0.2", "show",
                "click btnRelics", "click addFriends", "cancel", "click btnRelics", "click addFriends", "",
                "click btnRelics", "click fbWindow/close", "wait 0.2", "show", "quit"));
            Assert.DoesNotContain("Exception", output);
            string[] shows = output.Split("scene: ");
            Assert.Contains("[BoostUpgrade/fbWindow/addFriends]", shows[1]);
            Assert.Contains("Facebook: Facebook app request: message", output);
            Assert.Contains("GameAnalytics: EVENT_INVITE_FRIENDS:3 1\n", output);
            // 2 relics plus one for each of the three invited ids gives 5.
            Assert.Contains(Shop + "amountOfRelics: 5\n", shows[2]);
            Assert.DoesNotContain("fbWindow", shows[2]);
            Assert.Contains(Shop + "amountOfRelics: 5\n", shows[3]);
            Assert.DoesNotContain("fbWindow", shows[3]);
            // Exactly one invite event is logged, so neither the cancel nor the empty reply may
            // log one.
            Assert.Single(output.Split("EVENT_INVITE_FRIENDS").Skip(1));
            Assert.Equal(5, int.Parse(host.Saved("relics")));
        }
    }
}
