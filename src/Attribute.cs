using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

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

    public static AttributeContainer LoadFromText(string text) {
        var serializer = new XmlSerializer(typeof(AttributeContainer));
        // Returns null if the root deserializes to some other type; malformed XML throws.
        return serializer.Deserialize(new StringReader(text)) as AttributeContainer;
    }
}
