using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the game data from Resources/TextAssets once and hands out the loaded objects themselves,
/// not copies. MapController renames the player's own territory to "walrus" in place, and War,
/// Boss and Ragnarok find it again by that id, so lookups read the current field values.
/// </summary>
public class XmlManager
{
    private const string PATH = "TextAssets/";

    private static XmlManager instance;

    public static XmlManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new XmlManager();
            }
            return instance;
        }
    }

    private bool isLoaded;

    private List<Character> characters;
    private List<MapSpecie> species;
    private List<MapConqueror> mapConquerors;
    private List<Attribute> attributes;
    private List<Boost> boosts;
    private List<Background> backgrounds;
    private List<Food> foods;

    /// <summary>
    /// Loads every file synchronously, since GameRoot reads a specie in the same Awake. A second
    /// call does nothing, so changes made to the shared objects are kept.
    /// </summary>
    public void Init()
    {
        if (this.isLoaded)
        {
            return;
        }
        this.characters = CharacterContainer.LoadFromText(LoadText("characters")).characters;
        this.species = MapSpecieContainer.LoadFromText(LoadText("species")).species;
        this.mapConquerors = MapConquerorContainer.LoadFromText(LoadText("map_conquerors")).mapIds;
        this.attributes = AttributeContainer.LoadFromText(LoadText("attributes")).attributes;
        this.boosts = BoostContainer.LoadFromText(LoadText("boosts")).boosts;
        this.backgrounds = BackgroundContainer.LoadFromText(LoadText("backgrounds")).backgrounds;
        this.foods = FoodContainer.LoadFromText(LoadText("foods")).food;
        this.isLoaded = true;
    }

    private string LoadText(string fileName)
    {
        return Resources.Load<TextAsset>(PATH + fileName).text;
    }

    /// <summary>
    /// The highest evolution level. Characters outside the tree (walrus, spider, ragnarok) have
    /// level 0 and do not count.
    /// </summary>
    public int GetLevelCount()
    {
        int count = 0;
        foreach (Character character in this.characters)
        {
            if (character.level > count)
            {
                count = character.level;
            }
        }
        return count;
    }

    /// <summary>
    /// The number of branches at a level; 0 for a level without characters.
    /// </summary>
    public int GetPathCountByLevel(int level)
    {
        int count = 0;
        foreach (Character character in this.characters)
        {
            if (character.level == level)
            {
                count++;
            }
        }
        return count;
    }

    public List<Character> GetCharacters()
    {
        return this.characters;
    }

    public Character GetCharacterById(string id)
    {
        foreach (Character character in this.characters)
        {
            if (character.id == id)
            {
                return character;
            }
        }
        return null;
    }

    public Character GetCharacterByLevelPath(int level, int levelPath)
    {
        foreach (Character character in this.characters)
        {
            if (character.level == level && character.levelPath == levelPath)
            {
                return character;
            }
        }
        return null;
    }

    /// <summary>
    /// A new list holding the shared species, so callers may sort and reorder it while changes to
    /// the species themselves stay.
    /// </summary>
    public List<MapSpecie> GetSpecies()
    {
        return new List<MapSpecie>(this.species);
    }

    /// <summary>
    /// Searches the current ids, so a territory renamed at runtime ("walrus") is found by its new
    /// id. Null when there is none.
    /// </summary>
    public MapSpecie GetSpecieById(string id)
    {
        foreach (MapSpecie specie in this.species)
        {
            if (specie.id == id)
            {
                return specie;
            }
        }
        return null;
    }

    public MapSpecie GetSpecieByMap(string mapId)
    {
        foreach (MapSpecie specie in this.species)
        {
            if (specie.mapId == mapId)
            {
                return specie;
            }
        }
        return null;
    }

    public MapConqueror GetMapConqueror(string mapId)
    {
        foreach (MapConqueror mapConqueror in this.mapConquerors)
        {
            if (mapConqueror.mapId == mapId)
            {
                return mapConqueror;
            }
        }
        return null;
    }

    /// <summary>
    /// The unit prefabs of every territory's animal except "init" and "ragnarok", without repeats.
    /// Worked out on each call, so the player's own territory counts as the walrus it became.
    /// </summary>
    public List<string> GetEnemySpeciesForRagnarok()
    {
        List<string> prefabs = new List<string>();
        foreach (MapSpecie specie in this.species)
        {
            if (specie.id == "init" || specie.id == "ragnarok")
            {
                continue;
            }
            Character character = GetCharacterById(specie.characterId);
            if (character != null && !string.IsNullOrEmpty(character.prefabProfil) && !prefabs.Contains(character.prefabProfil))
            {
                prefabs.Add(character.prefabProfil);
            }
        }
        return prefabs;
    }

    public Attribute GetAttributeByLevel(string name, int level)
    {
        foreach (Attribute attribute in this.attributes)
        {
            if (attribute.name == name && attribute.level == level)
            {
                return attribute;
            }
        }
        return null;
    }

    /// <summary>
    /// The highest level of an attribute; 0 for an unknown name.
    /// </summary>
    public int GetAttributeLevelCount(string name)
    {
        int count = 0;
        foreach (Attribute attribute in this.attributes)
        {
            if (attribute.name == name && attribute.level > count)
            {
                count = attribute.level;
            }
        }
        return count;
    }

    /// <summary>
    /// Null past the highest level, which the shop shows as "Maximum level".
    /// </summary>
    public Boost GetBoost(string id, int level)
    {
        foreach (Boost boost in this.boosts)
        {
            if (boost.id == id && boost.level == level)
            {
                return boost;
            }
        }
        return null;
    }

    /// <summary>
    /// The highest level of a boost; 0 for an unknown id.
    /// </summary>
    public int GetBoostLevelCount(string id)
    {
        int count = 0;
        foreach (Boost boost in this.boosts)
        {
            if (boost.id == id && boost.level > count)
            {
                count = boost.level;
            }
        }
        return count;
    }

    /// <summary>
    /// The ids of the boosts the scene offers ("Leveling" or "War") whose level-1 requirements the
    /// health and damage levels meet.
    /// </summary>
    public List<string> GetAvailableBoosts(int levelHealth, int levelDamage, string sceneName)
    {
        List<string> ids = new List<string>();
        foreach (Boost boost in this.boosts)
        {
            if (boost.level == 1 && boost.scene == sceneName && boost.reqLvlHealth <= levelHealth && boost.reqLvlDamage <= levelDamage && !ids.Contains(boost.id))
            {
                ids.Add(boost.id);
            }
        }
        return ids;
    }

    /// <summary>
    /// The background with the highest requirements that the levels meet, or null if none.
    /// </summary>
    public Background GetBackground(int levelHealth, int levelDamage)
    {
        Background result = null;
        foreach (Background background in this.backgrounds)
        {
            if (background.reqLvlHealth <= levelHealth && background.reqLvlDamage <= levelDamage
                && (result == null || background.reqLvlHealth + background.reqLvlDamage >= result.reqLvlHealth + result.reqLvlDamage))
            {
                result = background;
            }
        }
        return result;
    }

    public List<Food> GetFood()
    {
        return this.foods;
    }

    /// <summary>
    /// A new list of the foods of a type ("health" or "damage") unlocked at that level.
    /// </summary>
    public List<Food> GetFoodByLevel(string type, int level)
    {
        List<Food> result = new List<Food>();
        foreach (Food food in this.foods)
        {
            if (food.type == type && food.reqLvl <= level)
            {
                result.Add(food);
            }
        }
        return result;
    }
}
