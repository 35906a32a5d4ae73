using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene wiring, as a Unity scene file would hold it: objects, components and public fields. A
/// builder sets what the code needs in a particular shape; Build then fills every public field
/// still null with a fresh child object named after the field.
/// </summary>
internal static class Wire
{
    /// <summary>Fields that hold a prefab asset in the scene, loaded from Resources/Prefabs.</summary>
    static readonly HashSet<string> prefabFields = new HashSet<string>
    {
        "dnaBone", "meteorPrefab", "damageTextPrefab", "relicPrefab", "scrollItem", "stripePrefab"
    };

    static readonly Assembly game = typeof(GameRoot).Assembly;

    /// <summary>Game components of the scene being built, in creation order.</summary>
    static readonly List<Component> built = new List<Component>();

    /// <summary>
    /// Runs a scene builder, then fills the null fields of each game component it made. The list
    /// grows while it is walked, so components the filler adds are filled as well.
    /// </summary>
    public static void Build(Action builder)
    {
        built.Clear();
        builder();
        for (int i = 0; i < built.Count; i++)
        {
            foreach (FieldInfo f in built[i].GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.GetValue(built[i]) == null)
                {
                    Fill(built[i], f, built[i].transform);
                }
            }
        }
        built.Clear();
    }

    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        if (!active)
        {
            go.SetActive(false);
        }
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        return (T)Add(go, typeof(T));
    }

    /// <summary>Adds a component; a Selectable gets the Image it draws with first.</summary>
    public static Component Add(GameObject go, Type type)
    {
        if (typeof(Selectable).IsAssignableFrom(type) && go.GetComponent<Image>() == null)
        {
            Add(go, typeof(Image));
        }
        Component c = go.AddComponent(type);
        if (c is Selectable s)
        {
            s.image = go.GetComponent<Image>();
        }
        if (type.Assembly == game)
        {
            built.Add(c);
        }
        return c;
    }

    /// <summary>A new object holding one component.</summary>
    public static T Make<T>(string name, Transform parent = null) where T : Component
    {
        return Add<T>(Obj(name, parent));
    }

    /// <summary>A tap target: a ClickArea over a raycast Image.</summary>
    public static ClickArea TapArea(string name, Transform parent = null)
    {
        return Add<ClickArea>(Make<Image>(name, parent).gameObject);
    }

    /// <summary>The object a field holds, filled first (under the component) when still null.</summary>
    public static GameObject Field(Component c, string field, Transform parent = null)
    {
        FieldInfo f = c.GetType().GetField(field);
        object value = f.GetValue(c) ?? Fill(c, f, parent ?? c.transform);
        return value as GameObject ?? ((Component)value).gameObject;
    }

    /// <summary>
    /// Places fields inside another field's object. Each group reads "container: field field ...",
    /// e.g. "windowWatchAd: watchButton closeButton".
    /// </summary>
    public static void Nest(Component c, params string[] groups)
    {
        foreach (string group in groups)
        {
            string[] parts = group.Split(':');
            Transform parent = Field(c, parts[0].Trim()).transform;
            foreach (string field in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                Field(c, field, parent);
            }
        }
    }

    /// <summary>Objects the scene holds inactive (nothing in the code hides them).</summary>
    public static void Off(Component c, params string[] fields)
    {
        foreach (string field in fields)
        {
            Field(c, field).SetActive(false);
        }
    }

    /// <summary>
    /// Fills one field: prefab fields from Resources, GameObject/Transform/Component with a child
    /// named after the field, a Sprite with a blank one of that name, arrays and lists of those
    /// empty. Other types stay as they are.
    /// </summary>
    static object Fill(Component c, FieldInfo f, Transform parent)
    {
        Type t = f.FieldType;
        object value = null;
        if (t == typeof(GameObject) && prefabFields.Contains(f.Name))
        {
            value = Resources.Load<GameObject>("Prefabs/" + f.Name);
            if (value == null)
            {
                Console.WriteLine("host: missing prefab Prefabs/" + f.Name);
            }
        }
        else if (t == typeof(GameObject))
        {
            value = Obj(f.Name, parent);
        }
        else if (t == typeof(Transform) || t == typeof(RectTransform))
        {
            value = Obj(f.Name, parent).transform;
        }
        else if (t == typeof(Sprite))
        {
            Sprite sprite = Blank();
            sprite.name = f.Name;
            value = sprite;
        }
        else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
        {
            value = Add(Obj(f.Name, parent), t);
        }
        else if (t.IsArray && Wired(t.GetElementType()))
        {
            value = Array.CreateInstance(t.GetElementType(), 0);
        }
        else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Wired(t.GetGenericArguments()[0]))
        {
            value = (IList)Activator.CreateInstance(t);
        }
        if (value != null)
        {
            f.SetValue(c, value);
        }
        return value;
    }

    static bool Wired(Type t)
    {
        return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
    }

    /// <summary>A sprite over a plain opaque texture (a new texture is opaque white).</summary>
    public static Sprite Blank(int size = 64)
    {
        return Sprite.Create(new Texture2D(size, size), new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }

    /// <summary>A territory shape: an opaque disc touching the edges, transparent corners.</summary>
    public static Sprite Disc(int size = 64)
    {
        Texture2D tex = new Texture2D(size, size);
        float r = size / 2f;
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                float dx = x + 0.5f - r;
                float dy = y + 0.5f - r;
                tex.SetPixel(x, y, dx * dx + dy * dy <= r * r ? Color.white : Color.clear);
            }
        }
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }
}
