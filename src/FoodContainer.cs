/*
 * Maps a list of Food records to XML, with a "foods" array of "food" elements. Save writes that
 * XML to a file, and LoadFromText parses XML text back into a container.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine; 

[System.Serializable]
public class Food {

    public string id;
    public string name;
    public string type;
    public int reqLvl;
    public int value;
    public string prefab;

}

public class FoodContainer {

    [XmlArray("foods")]
    [XmlArrayItem("food")]
    //empty list created
    public List<Food> food = new List<Food>();

    const string FILE_EXTENTION = ".xml";
    const string PATH = "Resources/TextAssets/";

    public void Save(string fileName) {
        var serializer = new XmlSerializer(typeof(FoodContainer));
        // Writes to Application.dataPath/Resources/TextAssets/<fileName>.xml. FileMode.Create
        // overwrites any existing file.
        using (var stream = new FileStream(Path.Combine(Application.dataPath, PATH + fileName + FILE_EXTENTION), FileMode.Create)) {
            serializer.Serialize(stream, this);
        }
    }

    public static FoodContainer LoadFromText(string text) {
        var serializer = new XmlSerializer(typeof(FoodContainer));
        return serializer.Deserialize(new StringReader(text)) as FoodContainer;
    }
}
