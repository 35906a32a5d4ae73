using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class Attribute {

    // "health" or "damage"; name and level together are the key.
    public string name;
    public int level;
    // Damage per tap and per second for "damage", the boss-fight health for "health".
    public float value;
    // Points needed to reach the next level.
    public float score;

}

public class AttributeContainer {

    /// <summary>
    /// XmlArray and XmlArrayItem produce a &lt;attributes&gt; element holding &lt;attribute&gt; items. A file
    /// with no items loads as an empty list.
    /// </summary>
    [XmlArray("attributes")]
    [XmlArrayItem("attribute")]
    //empty list created
    public List<Attribute> attributes = new List<Attribute>();

    const string FILE_EXTENTION = ".xml";
    const string PATH = "Resources/TextAssets/";

    public void Save(string fileName) {
        var serializer = new XmlSerializer(typeof(AttributeContainer));
        // FileMode.Create overwrites any existing file. The file is written under
        // Application.dataPath, which is normally writable only in the editor.
        using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
            serializer.Serialize(stream, this);
        }
    }

    public static AttributeContainer LoadFromText(string text) {
        var serializer = new XmlSerializer(typeof(AttributeContainer));
        // Returns null if the root deserializes to some other type; malformed XML throws.
        return serializer.Deserialize(new StringReader(text)) as AttributeContainer;
    }
}
