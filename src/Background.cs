using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

[System.Serializable]
public class Background {

    // Prefab name under Resources/Prefabs.
    public string name;
    // Health and damage levels from which this background is shown.
    public int reqLvlHealth;
    public int reqLvlDamage;

}

public class BackgroundContainer {

    /// <summary>
    /// XmlArray and XmlArrayItem produce a &lt;backgrounds&gt; element holding &lt;background&gt; items. A file
    /// with no items loads as an empty list.
    /// </summary>
    [XmlArray("backgrounds")]
    [XmlArrayItem("background")]
    //empty list created
    public List<Background> backgrounds = new List<Background>();

    public static BackgroundContainer LoadFromText(string text) {
        var serializer = new XmlSerializer(typeof(BackgroundContainer));
        // Returns null if the root deserializes to some other type; malformed XML throws.
        return serializer.Deserialize(new StringReader(text)) as BackgroundContainer;
    }
}
