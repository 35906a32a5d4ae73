/*
 * Plain data pair: an id string and a prefab name string.
 */
using UnityEngine;

public class Tutorial {
    public string id;
    public string prefabName;
}
