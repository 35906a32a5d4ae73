/*
 * Holds a list of IDs for each map ID and reads or writes the whole set as XML through
 * XmlSerializer. Save writes a file under the application's data folder, and LoadFromText parses
 * XML that is already in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class MapConqueror
{
    public string mapId;
    /// <summary>
    /// Initialized so that a new entry starts with an empty list rather than null.
    /// </summary>
    public List<string> shownByIds = new List<string>();
}

public class MapConquerorContainer
{
    private const string FILE_EXTENTION = ".xml";
    private const string PATH = "Resources/TextAssets/";
    
    /// <summary>
    /// Serialized as a map_ids element holding one map_id element per entry.
    /// </summary>
    [XmlArray("map_ids")]
    [XmlArrayItem("map_id")]
    public List<MapConqueror> mapIds = new List<MapConqueror>();

    public void Save(string fileName)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(MapConquerorContainer));
        // FileMode.Create overwrites an existing file; fileName "levels" gives
        // dataPath/Resources/TextAssets/levels.xml.
        using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create))
        {
            serializer.Serialize(stream, this);
        }
    }

    public static MapConquerorContainer LoadFromText(string text)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(MapConquerorContainer));
        // The as cast yields null if the result is not a MapConquerorContainer, and malformed XML
        // makes Deserialize throw.
        return serializer.Deserialize(XmlReader.Create(new StringReader(text))) as MapConquerorContainer;
    }
}
