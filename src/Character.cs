/// <summary>
/// Plain record for one character entry in the XML: levels, names, prefab and preview references,
/// score and color, all public so XmlSerializer can fill them.
/// </summary>
public class Character{

    public string id;
    public int level;
    public int levelPath;
    public string name;
    public string prefab;
    public string prefabUI;
    public string prefabProfil;
    public string preview;
    public string charPreview;
    public string scenePrefab;
    public int score;
    public int adBoost;
    public string color;
}
