/*
 * Checks which scene the host opens at start: Creature on a first launch and after quitting it,
 * and otherwise by creature level and the number of territories conquered in the save. The runs in
 * each test share a save folder. The second launch in the first test starts from what the first
 * one saved on quit.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstLaunchOpensCreatureAtLevelOneAndResumesAfterQuit()
    {
        using (var host = new HostSession())
        {
            // With no save, two taps are expected to put the score at 20.
            string first = host.Run("wait 1", "show", "tap btnClickArea 100 100", "tap btnClickArea 100 100", "wait 1", "show", "quit");
            Assert.Contains("scene: Creature\n", first);
            Assert.Contains("GameView/txtScore: 20\n", first);
            Assert.DoesNotContain("Exception", first);

            string second = host.Run("wait 1", "show", "quit");
            Assert.Contains("scene: Creature\n", second);
            // The resumed run is expected to show a score other than 20.
            Assert.DoesNotContain("GameView/txtScore: 20\n", second);
        }
    }

    [Fact]
    public void StartSceneFollowsLevelAndConqueredTerritories()
    {
        using (var host = new HostSession())
        {
            // These saves have only ints. At level 7, two conquered territories still start on
            // Creature.
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":7,\"mapSaveboar\":1,\"mapSavebull\":1}}");
            Assert.Contains("scene: Creature\n", host.Run("wait 1", "show", "quit"));
            // Level 8 with one territory starts on Map, and with two on Leveling.
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8,\"mapSaveboar\":1}}");
            Assert.Contains("scene: Map\n", host.Run("wait 1", "show", "quit"));
            host.WritePrefs("{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8,\"mapSaveboar\":1,\"mapSavebull\":1}}");
            string output = host.Run("wait 1", "show", "quit");
            Assert.Contains("scene: Leveling\n", output);
            Assert.DoesNotContain("Exception", output);
        }
    }
}
