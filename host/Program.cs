// The start program: it plays Unity's part for the game scripts. It builds each scene's objects as
// the scene file would (Scenes.cs, Wire.cs), runs the frame loop of the engine stand-in and takes
// typed commands from stdin, one a line:
//   show | click PATH | tap PATH X Y | wait SECONDS | key escape | pause | resume | quit
// PATH is the end of an object path (object names from the root joined by '/').
// Usage: dotnet run --project host -- SAVE_FOLDER   (default folder "save")
using System;
using System.Collections.Generic;
using System.Globalization;
using Facebook.Unity;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

internal static class Program
{
    static int Main(string[] args)
    {
        PlayerPrefs.Open(args.Length > 0 ? args[0] : "save");
        // A Facebook dialog is answered by the next input line (end of input cancels it).
        FB.Dialog = description =>
        {
            Console.WriteLine("Facebook: " + description + " (answer: ...)");
            return Console.ReadLine();
        };
        Scenes.Register();
        SceneManager.LoadScene(0);
        PlayerLoop.Frame();

        string line;
        while (!Application.isQuitRequested && (line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine("host: " + e);
            }
        }
        if (!Application.isQuitRequested)
        {
            Application.Quit();
        }
        return 0;
    }

    static void Run(string line)
    {
        if (line.Length == 0)
        {
            return;
        }
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "show":
                Show();
                return;
            case "click":
                Click(rest);
                return;
            case "tap":
                float x, y;
                if (words.Length >= 4 && Number(words[words.Length - 2], out x) && Number(words[words.Length - 1], out y))
                {
                    Tap(string.Join(" ", words, 1, words.Length - 3), x, y);
                    return;
                }
                break;
            case "wait":
                float seconds;
                if (words.Length == 2 && Number(words[1], out seconds))
                {
                    PlayerLoop.Run(seconds);
                    return;
                }
                break;
            case "key":
                if (rest == "escape")
                {
                    Input.PressKey(KeyCode.Escape);
                    PlayerLoop.Frame();
                    return;
                }
                break;
            case "pause":
            case "resume":
                PlayerLoop.ApplicationPause(words[0] == "pause");
                PlayerLoop.Frame();
                return;
            case "quit":
                Application.Quit();
                return;
        }
        Console.WriteLine("unknown command: " + line);
    }

    static bool Number(string text, out float value)
    {
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>The scene, then every visible Text, every active Button (with its icon) and every playing Spine skeleton, in hierarchy order.</summary>
    static void Show()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (GameObject go in Tree())
        {
            Text text = go.GetComponent<Text>();
            if (text != null && text.enabled)
            {
                Console.WriteLine(Path(go) + ": " + text.text);
            }
            Button button = go.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                Console.WriteLine("[" + Path(go) + "]" + Icon(button) + (button.interactable ? "" : " (off)"));
            }
            SkeletonAnimation skeleton = go.GetComponent<SkeletonAnimation>();
            if (skeleton != null && skeleton.enabled && skeleton.AnimationName != null)
            {
                Console.WriteLine(Path(go) + " (" + skeleton.AnimationName + ")");
            }
        }
    }

    /// <summary>The name of the sprite a button shows, when it has a named one: " soundOff".</summary>
    static string Icon(Button button)
    {
        Sprite sprite = button.image != null ? button.image.sprite : null;
        return sprite != null && sprite.name != "" ? " " + sprite.name : "";
    }

    static void Click(string path)
    {
        foreach (GameObject go in Find(path))
        {
            Button button = go.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                button.OnPointerClick(new PointerEventData(null));
                PlayerLoop.Frame();
                return;
            }
        }
        Console.WriteLine("no button " + path);
    }

    static void Tap(string path, float x, float y)
    {
        foreach (GameObject go in Find(path))
        {
            if (!EventSystem.Tap(go, new Vector2(x, y)))
            {
                Console.WriteLine("tap missed " + path);
            }
            PlayerLoop.Frame();
            return;
        }
        Console.WriteLine("no object " + path);
    }

    /// <summary>Active objects whose path ends with the given one, at a '/' boundary.</summary>
    static IEnumerable<GameObject> Find(string path)
    {
        List<GameObject> found = new List<GameObject>();
        foreach (GameObject go in Tree())
        {
            string full = Path(go);
            if (full == path || full.EndsWith("/" + path))
            {
                found.Add(go);
            }
        }
        return found;
    }

    /// <summary>Active objects, depth first: roots in creation order, then their children.</summary>
    static List<GameObject> Tree()
    {
        List<GameObject> list = new List<GameObject>();
        foreach (GameObject go in PlayerLoop.Objects)
        {
            if (go.transform.parent == null)
            {
                Walk(go.transform, list);
            }
        }
        return list;
    }

    static void Walk(Transform t, List<GameObject> list)
    {
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        list.Add(t.gameObject);
        for (int i = 0; i < t.childCount; i++)
        {
            Walk(t.GetChild(i), list);
        }
    }

    static string Path(GameObject go)
    {
        Transform parent = go.transform.parent;
        return parent == null ? go.name : Path(parent.gameObject) + "/" + go.name;
    }
}
