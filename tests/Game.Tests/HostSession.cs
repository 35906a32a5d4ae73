using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

/// <summary>
/// Runs the start program (host) on a save folder, as a person would: typed commands in, printed lines out.
/// </summary>
public sealed class HostSession : IDisposable
{
    public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    public string Run(params string[] commands)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" \"" + SaveFolder + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        using (var process = Process.Start(info))
        {
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            process.StandardInput.Write(string.Join("\n", commands) + "\n");
            process.StandardInput.Close();
            process.WaitForExit();
            return output.Result + error.Result;
        }
    }

    /// <summary>Writes the PlayerPrefs file as a former run would have left it: {"ints":{..},"floats":{..},"strings":{..}}.</summary>
    public void WritePrefs(string json)
    {
        Directory.CreateDirectory(SaveFolder);
        File.WriteAllText(Path.Combine(SaveFolder, "prefs.json"), json);
    }

    /// <summary>A value of the save the host left (from ints, floats or strings), as text; null when missing.</summary>
    public string Saved(string key)
    {
        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(SaveFolder, "prefs.json"))))
        {
            foreach (JsonProperty part in doc.RootElement.EnumerateObject())
            {
                if (part.Value.TryGetProperty(key, out JsonElement value))
                {
                    return value.ToString();
                }
            }
        }
        return null;
    }

    public void Dispose()
    {
        if (Directory.Exists(SaveFolder))
        {
            Directory.Delete(SaveFolder, true);
        }
    }
}
