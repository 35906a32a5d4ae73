using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

[System.Serializable]
public class Boost {

    // One of the GameShareData BOOST_* ids; id and level together are the key.
    public string id;
    public int level;
    // "Leveling" or "War": the scene whose boost bar offers it.
    public string scene;
    // Health and damage levels needed before the boost is offered.
    public int reqLvlHealth;
    public int reqLvlDamage;
    // Relics paid to reach this level.
    public int cost;
    public float value;
    public float duration;
    public float cooldown;

}

public class BoostContainer {

    /// <summary>
    /// XmlArray and XmlArrayItem produce a &lt;boosts&gt; element holding &lt;boost&gt; items. A file
    /// with no items loads as an empty list.
    /// </summary>
    [XmlArray("boosts")]
    [XmlArrayItem("boost")]
    //empty list created
    public List<Boost> boosts = new List<Boost>();

    public static BoostContainer LoadFromText(string text) {
        var serializer = new XmlSerializer(typeof(BoostContainer));
        // Returns null if the root deserializes to some other type; malformed XML throws.
        return serializer.Deserialize(new StringReader(text)) as BoostContainer;
    }
}
