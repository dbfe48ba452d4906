/*
 * Describes a downloadable scene by its scene name, asset bundle name and per-platform bundle
 * hashes. The description is read from and written to JSON files with Newtonsoft.Json.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using System.IO;
using System;

[Serializable]
public class LevelConfig
{
    public string sceneName;
    public string bundleName;
    public PlatformHashes hashes;

    /// <summary>
    /// Parameterless constructor used by JSON deserialization.
    /// </summary>
    [UsedImplicitly]
    public LevelConfig()
    {

    }

    /// <summary>
    /// Build target names must match exactly. An unknown target stores nothing, though an empty
    /// PlatformHashes is still created.
    /// </summary>
    public void SetHashToHashes(string hash, string buildTarget)
    {
        if(hashes == null)hashes = new PlatformHashes();
        switch (buildTarget)
        {
            case "Android":
                hashes.android = hash;
                break;
            case "StandaloneWindows64":
                hashes.windows = hash;
                break;
            case "iOS":
                hashes.ios = hash;
                break;
            case "StandaloneOSX":
                hashes.osx = hash;
                break;
        }
    }

    public static LevelConfig LoadConfig(string fullPath)
    {
        // Reading throws if the file is missing or unreadable.
        var file = File.ReadAllText(fullPath);

        var config = JsonConvert.DeserializeObject<LevelConfig>(file);

        return config;
    }

    public void SaveConfig(string fullPath)
    {
        // CreateText overwrites any existing file, and disposing the writer flushes the indented
        // JSON to disk.
        using (var outputFile = File.CreateText(fullPath))
        {
            var text = JsonConvert.SerializeObject(this, Formatting.Indented);
            outputFile.Write(text);
        }
    }
}

public class PlatformHashes
{
    public string android;
    public string ios;
    public string windows;
    public string osx;

    public string GetHash()
    {
        // Returns the Windows hash whatever platform is running.
        return windows;
    }
}
