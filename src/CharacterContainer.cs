/*
 * Holds the list of Character records and converts it to and from XML with XmlSerializer. Save
 * writes the list into the project's Resources/TextAssets folder, and LoadFromText reads it back
 * from XML text already in memory.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;


public class CharacterContainer
{
    /// <summary>
    /// Serialized as a characters element with one character element per entry; each public
    /// Character field becomes a child element of the same name.
    /// </summary>
    [XmlArray("characters")]
    [XmlArrayItem("character")]
    public List<Character> characters = new List<Character>();

    const string FILE_EXTENTION = ".xml";
    const string PATH = "Resources/TextAssets/";

    public void Save(string fileName)
    {
        var serializer = new XmlSerializer(typeof(CharacterContainer));
        // FileMode.Create overwrites an existing file of the same name; the folder under
        // Application.dataPath must already exist.
        using (var stream = new FileStream(
            Path.Combine(UnityEngine.Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create))
        {
            serializer.Serialize(stream, this);
        }
    }

    public static CharacterContainer LoadFromText(string text)
    {
        var serializer = new XmlSerializer(typeof(CharacterContainer));
        // Malformed XML or an unexpected root element makes XmlSerializer throw an
        // InvalidOperationException.
        return serializer.Deserialize(new StringReader(text)) as CharacterContainer;
    }
}
