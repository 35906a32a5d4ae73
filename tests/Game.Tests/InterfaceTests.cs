/*
 * Drives the host through the pie-menu ring, the settings window, the back key and the toast
 * notice, and checks what each "show" prints. Each test starts a fresh HostSession, which is a
 * temporary save folder deleted on dispose. Some tests first write a save file so the game starts
 * past the creature stage. Run sends the whole command list in one go and gets all the output
 * back. Shows then cuts that output into one piece per "show", so each assertion looks only at the
 * screen printed at that point.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>The pie menu, settings, back key and notices, through the host.</summary>
public class InterfaceTests
{
    /// <summary>
    /// A save at creature level 8 with 1000 population but no territory conquered; the game then
    /// starts on Map.
    /// </summary>
    const string PastEvolution = "{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8},\"floats\":{},\"strings\":{\"PLAYER_PREFS_POPULATION_COUNT\":\"1000\"}}";
    /// <summary>
    /// A save at creature level 8 with the boar and bull territories conquered; the game then
    /// starts on Leveling.
    /// </summary>
    const string TwoConquered = "{\"ints\":{\"PLAYER_PREFS_LEVEL:0\":8,\"mapSaveboar\":1,\"mapSavebull\":1},\"floats\":{},\"strings\":{}}";

    static string Run(HostSession host, params string[] commands)
    {
        // HostSession.Run appends the host's standard error after its standard output, so these
        // checks also catch anything written to stderr.
        string output = host.Run(commands);
        Assert.DoesNotContain("Exception", output);
        // This file also rejects "Error", which the Leveling tests' own Run does not.
        Assert.DoesNotContain("Error", output);
        return output;
    }

    /// <summary>The output of each show, in order (index 0 is what came before the first).</summary>
    static string[] Shows(string output)
    {
        // Any "scene: " in the output starts a new piece, not only the one a show prints. With
        // three shows, the array has four entries and entry 3 runs to the end of the output.
        return output.Split("scene: ");
    }

    [Fact]
    public void PieMenuOpensClosesAndItsButtonsKeepTheirRules()
    {
        using (var host = new HostSession())
        {
            // With no save the game starts on Creature. Show 1 has the ring open and show 2
            // follows a map click before evolving. Show 3 has settings open and show 4 has them
            // closed again. Show 5 comes after settings were reopened and the ring button pressed,
            // and show 6 after the evolution button.
            string[] shows = Shows(Run(host, "wait 1", "click pieButton", "wait 1", "show", "click PieControll/map", "wait 1", "show",
                "click pieButton", "wait 1", "click PieControll/settings", "show", "click PieControll/settings", "show",
                "click PieControll/settings", "click pieButton", "wait 1", "show",
                "click pieButton", "wait 1", "click PieControll/evolution", "wait 1", "show", "quit"));
            Assert.Contains("[PieControll/map]\n[PieControll/pieButton]\n[PieControll/creature]\n[PieControll/evolution]\n[PieControll/settings]\n", shows[1]);
            Assert.Contains("Toast/toastText: You must evolve first!\n", shows[2]);
            // A refused ring button also closes the ring, since none of its buttons are listed.
            Assert.DoesNotContain("PieControll/map", shows[2]);
            Assert.StartsWith("Creature", shows[2]);
            Assert.Contains("[SettingsView/panelSettings/buttonSound]", shows[3]);
            Assert.DoesNotContain("SettingsView", shows[4]);
            // Closing the ring closes the settings too.
            Assert.DoesNotContain("SettingsView", shows[5]);
            Assert.DoesNotContain("PieControll/map", shows[5]);
            Assert.StartsWith("Evolution", shows[6]);
        }
    }

    [Fact]
    public void PieCreatureAfterEvolutionOpensLevelingOnlyWithTwoTerritoriesConquered()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(PastEvolution);
            // With PastEvolution the start scene is Map, and the creature button is expected to
            // leave it there with a notice.
            string[] shows = Shows(Run(host, "wait 1", "click pieButton", "wait 1", "click PieControll/creature", "show", "quit"));
            Assert.StartsWith("Map", shows[1]);
            Assert.Contains("Toast/toastText: Not now!\n", shows[1]);

            // WritePrefs overwrites the save the first run left, so the second run starts on
            // Leveling. The map button is clicked first so that the creature button has a scene to
            // leave.
            host.WritePrefs(TwoConquered);
            shows = Shows(Run(host, "wait 1", "click pieButton", "wait 1", "click PieControll/map", "wait 1", "show",
                "click pieButton", "wait 1", "click PieControll/creature", "wait 1", "show", "quit"));
            Assert.StartsWith("Map", shows[1]);
            Assert.StartsWith("Leveling", shows[2]);
        }
    }

    [Fact]
    public void SettingsToggleSoundAndMusicWithTheirIconsAndLogInToFacebook()
    {
        using (var host = new HostSession())
        {
            // Sound and music are both switched off before show 1, and a tap on the click area
            // follows that show. Both are switched back on before show 2, and the second tap and
            // both Facebook logins follow it. The first login is cancelled and the second
            // accepted.
            string output = Run(host, "wait 1", "click pieButton", "wait 1", "click PieControll/settings", "click buttonSound",
                "click buttonMusic", "show", "tap btnClickArea 100 100", "click buttonSound", "click buttonMusic", "show",
                "tap btnClickArea 100 100", "click buttonFacebook", "cancel", "click buttonFacebook", "yes", "quit");
            string[] shows = Shows(output);
            Assert.Contains("[SettingsView/panelSettings/buttonSound] soundOff\n[SettingsView/panelSettings/buttonMusic] musicOff\n", shows[1]);
            Assert.Contains("[SettingsView/panelSettings/buttonSound] soundOn\n[SettingsView/panelSettings/buttonMusic] musicOn\n", shows[2]);
            // The mute lines come from the clicks before the first show, so they land in piece 0.
            Assert.Contains("FMOD: pause on\nFMOD: volume event:/MUSIC/MAIN MUSIC APPROACH 2 0\n", shows[0]);
            // While the sound is off a tap plays nothing; once it is back on, it does.
            Assert.DoesNotContain("FMOD: play", shows[1]);
            Assert.Contains("FMOD: play event:/SOUNDS/TAP CLICK 2/TAP CLICK 2 MULTI", shows[2]);
            // Both login prompts come after show 2, so their lines are expected there, in order.
            Assert.Contains("Facebook: Facebook login (answer: ...)\nUser cancelled login\nFacebook: Facebook login (answer: ...)\n100000000000001\npublic_profile\n", shows[2]);
        }
    }

    [Fact]
    public void BackKeyClosesTheWindowGoesBackOneSceneThenAsksBeforeItQuits()
    {
        using (var host = new HostSession())
        {
            // Escape in Evolution goes back to Creature. The next escape only closes the reopened
            // settings window, the one after that prompts to quit, and the last escape comes 1 s
            // later.
            string output = Run(host, "wait 1", "click pieButton", "wait 1", "click PieControll/evolution", "wait 1", "show",
                "key escape", "wait 1", "show", "click pieButton", "wait 1", "click PieControll/settings", "key escape", "show",
                "key escape", "show", "wait 1", "key escape", "show", "quit");
            string[] shows = Shows(output);
            Assert.StartsWith("Evolution", shows[1]);
            Assert.StartsWith("Creature", shows[2]);
            Assert.StartsWith("Creature", shows[3]);
            Assert.DoesNotContain("SettingsView", shows[3]);
            Assert.DoesNotContain("Press once again", shows[3]);
            // This is the first escape with no window open and no earlier scene to return to.
            Assert.Contains("Toast/toastText: Press once again to exit\n", shows[4]);
            // The second press within 2 s quits: the last show prints nothing.
            Assert.Equal(5, shows.Length);
        }
    }

    [Fact]
    public void BackKeyLeavesWarForTheMapButNeverGoesBackIntoWarAndAsksAgainAfterTwoSeconds()
    {
        using (var host = new HostSession())
        {
            host.WritePrefs(PastEvolution);
            // map2 is attacked right away from a PastEvolution start, so War is the scene the back
            // key leaves.
            string[] shows = Shows(Run(host, "wait 1", "click map2", "click btnAttack", "wait 1", "show", "key escape", "wait 1", "show", "quit"));
            Assert.StartsWith("War", shows[1]);
            Assert.StartsWith("Map", shows[2]);

            // The war is lost to the boss, which opens Leveling; back from there asks to exit.
            host.WritePrefs(PastEvolution);
            // After the 120 s wait the war has ended and Leveling is open. The two escapes are 2.5
            // s apart, longer than the 2 s quit window, so the second one asks again instead of
            // quitting.
            shows = Shows(Run(host, "wait 1", "click map2", "click btnAttack", "wait 120", "show", "key escape", "wait 2.5",
                "key escape", "show", "quit"));
            Assert.StartsWith("Leveling", shows[1]);
            // Still Leveling after the escapes, so back from there did not lead into War.
            Assert.StartsWith("Leveling", shows[2]);
            Assert.Contains("Toast/toastText: Press once again to exit\n", shows[2]);
        }
    }

    [Fact]
    public void NoticeShowsItsTextForThreeSecondsThenHides()
    {
        using (var host = new HostSession())
        {
            // The notice appears at the click. At 2.9 s it is still up, and by 3.1 s it is gone.
            string[] shows = Shows(Run(host, "wait 1", "click pieButton", "wait 1", "click PieControll/map", "wait 2.9", "show",
                "wait 0.2", "show", "quit"));
            Assert.Contains("Toast/toastText: You must evolve first!\n", shows[1]);
            Assert.DoesNotContain("Toast", shows[2]);
        }
    }
}
