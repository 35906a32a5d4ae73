/*
 * Round-trips each of the four XML containers. It reads the shipped file from Resources/TextAssets
 * in the test output, saves it through the container's Save, reloads the written copy and checks
 * that one known entry survives. Pointing Application.dataPath at a fresh temporary folder sends
 * every Save there. The test creates the TextAssets folder before the first save and removes the
 * whole tree at the end.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class DataFileTests
{
    [Fact]
    public void EachContainerSavesUnderResourcesTextAssetsAndLoadsItBack()
    {
        string shipped = Path.Combine(AppContext.BaseDirectory, "Resources", "TextAssets");
        // The Guid in "N" format gives each run its own folder, so runs cannot read each other's
        // saved files.
        string dataPath = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
        string saved = Path.Combine(dataPath, "Resources", "TextAssets");
        Directory.CreateDirectory(saved);
        Application.dataPath = dataPath;
        try
        {
            // Save is given a bare name, and the reload expects it to appear as name.xml under
            // dataPath/Resources/TextAssets.
            CharacterContainer.LoadFromText(File.ReadAllText(Path.Combine(shipped, "characters.xml"))).Save("characters");
            var characters = CharacterContainer.LoadFromText(File.ReadAllText(Path.Combine(saved, "characters.xml")));
            Assert.Contains(characters.characters, c => c.id == "fish" && c.level == 3);

            FoodContainer.LoadFromText(File.ReadAllText(Path.Combine(shipped, "foods.xml"))).Save("foods");
            var foods = FoodContainer.LoadFromText(File.ReadAllText(Path.Combine(saved, "foods.xml")));
            Assert.Contains(foods.food, f => f.type == "health" && f.reqLvl == 1);

            MapSpecieContainer.LoadFromText(File.ReadAllText(Path.Combine(shipped, "species.xml"))).Save("species");
            var species = MapSpecieContainer.LoadFromText(File.ReadAllText(Path.Combine(saved, "species.xml")));
            Assert.Contains(species.species, s => s.id == "spider" && s.population > 0);

            MapConquerorContainer.LoadFromText(File.ReadAllText(Path.Combine(shipped, "map_conquerors.xml"))).Save("map_conquerors");
            var conquerors = MapConquerorContainer.LoadFromText(File.ReadAllText(Path.Combine(saved, "map_conquerors.xml")));
            Assert.Contains(conquerors.mapIds, m => m.shownByIds.Count > 0);
        }
        finally
        {
            // The temporary tree is deleted even when an assertion or a load throws.
            Directory.Delete(dataPath, true);
        }
    }
}
