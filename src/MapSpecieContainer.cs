/*
 * Holds the species table and converts it to and from XML. LoadFromText deserializes a string into
 * the list, and Save writes the list to an .xml file under the project's data path.
 */
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

public class MapSpecie
{
    public string id;
    public string characterId;
    public string mapId;
    /// <summary>
    /// Rate added per tick once the species is conquered.
    /// </summary>
    public float pps; // pps
    /// <summary>
    /// Price of attacking: population for most species, relics for ragnarok.
    /// </summary>
    public float populationCost;
    public long population;

    public float bossDamage;
    public float bossHealth;

    public string scenePrefab;
    public int relics;

    public string signatureSound;
}

public class MapSpecieContainer
{
    private const string FILE_EXTENTION = ".xml";
    private const string PATH = "Resources/TextAssets/";

    /// <summary>
    /// Serialized as one species element that wraps a specie element for each entry.
    /// </summary>
    [XmlArray("species")]
    [XmlArrayItem("specie")]
    public List<MapSpecie> species = new List<MapSpecie>();

    public void Save(string fileName)
    {
        var serializer = new XmlSerializer(typeof(MapSpecieContainer));

        // FileMode.Create overwrites any existing file of that name under
        // dataPath/Resources/TextAssets.
        using (var stream = new FileStream(Path.Combine(UnityEngine.Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create))
        {
            serializer.Serialize(stream, this);
        }
    }

    public static MapSpecieContainer LoadFromText(string text)
    {
        var serializer = new XmlSerializer(typeof(MapSpecieContainer));
        return serializer.Deserialize(new StringReader(text)) as MapSpecieContainer;
    }
}
