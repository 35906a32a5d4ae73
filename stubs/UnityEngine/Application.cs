// Stand-in for UnityEngine.Application, Debug and PlayerPrefs (Unity's engine API): plain C# that runs the game
// scripts here. Log lines go to Console.Out; PlayerPrefs live in SAVE_FOLDER/prefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// This stub lets dataPath be set and defaults it to the program's base folder, while in
        /// Unity dataPath is read-only.
        /// </summary>
        public static string dataPath { get; set; } = AppContext.BaseDirectory;

        // Stand-in only: Quit() has been called.
        public static bool isQuitRequested { get; private set; }

        public static event Action quitting;

        public static void Quit()
        {
            if (isQuitRequested)
            {
                return;
            }
            foreach (Behaviour b in PlayerLoop.Behaviours())
            {
                if (b.live)
                {
                    Lifecycle.Send(b, "OnApplicationQuit");
                }
            }
            // Then every object is unloaded (OnDisable, OnDestroy) as Unity does on quit: the
            // scene's first, the persistent ones created at boot last.
            GameObject[] all = PlayerLoop.objects.ToArray();
            Array.Reverse(all);
            foreach (GameObject go in all)
            {
                if (go.transform.parent == null)
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            PlayerPrefs.Save();
            isQuitRequested = true;
            if (quitting != null)
            {
                Lifecycle.Call(quitting);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(Format(message));
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + Format(message));
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + Format(message));
        public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);
        static string Format(object message) => message == null ? "Null" : message.ToString();
    }

    public static class PlayerPrefs
    {
        class Data
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        static Data data = new Data();
        static string file;

        // Stand-in only: loads folder/prefs.json if present (creating the folder); Save writes it there.
        public static void Open(string folder)
        {
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "prefs.json");
            data = File.Exists(file) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(file), options) : new Data();
        }

        public static void Save()
        {
            // Until Open has set a file, this stub keeps prefs only in memory and Save writes
            // nothing, whereas Unity always persists them.
            if (file != null)
            {
                File.WriteAllText(file, JsonSerializer.Serialize(data, options));
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return data.ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            data.ints[key] = value;
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue)
        {
            float value;
            return data.floats.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            data.floats[key] = value;
        }

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return data.strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        // Unity stores a null string as "".
        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            data.strings[key] = value ?? "";
        }

        public static void DeleteKey(string key)
        {
            data.ints.Remove(key);
            data.floats.Remove(key);
            data.strings.Remove(key);
        }
    }
}
