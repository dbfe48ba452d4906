/*
 * Copies audio files from one set of lesson folders into another, overwriting files with the same
 * name. TryCopyAudio lists the immediate subfolders of both configured paths and pairs them by
 * position. For each pair, it copies every file from the first subfolder of the source lesson into
 * the first subfolder of the target lesson.
 */
using System.IO;
using Utils;
using UnityEngine;

public class ChangeAudioFiles : MonoBehaviour
{
    public string pathToNewAudio = "C:/Users/user/Downloads/Telegram Desktop/Lessons15-26/";
    public string pathToRootAudio = "Russian";

    void TryCopyAudio()
    {
        DirectoryInfo[] newAudioLesonDirectories = GetDirectories(pathToNewAudio);
        DirectoryInfo[] rootAudioLesonDirectories = GetDirectories(pathToRootAudio);

	    // If the two paths have different lesson counts, the whole run stops with no copy and no
	    // log.
	    if (newAudioLesonDirectories.Length != rootAudioLesonDirectories.Length)
		    return;
	    
	    for (var i = 0; i < newAudioLesonDirectories.Length; i++)
	    {
		    // Pairing relies on both listings coming back in matching order. A lesson folder with
		    // no subfolder makes [0] throw.
		    var newDirectory = newAudioLesonDirectories[i].GetDirectories()[0];
		    var rootDirectory = rootAudioLesonDirectories[i].GetDirectories()[0];
		    
		    FileInfo[] audioFiles = GetAudioFiles(newDirectory);

		    CopyAudioFiles(rootDirectory, audioFiles);
	    }

	    DebugEx.Log("End");
    }

    static void CopyAudioFiles(DirectoryInfo rootAudioDirectory, FileInfo[] newAudioFiles)
	{
		for (int i = 0; i < newAudioFiles.Length; i++)
		{
			var path = $"{rootAudioDirectory.FullName}/{newAudioFiles[i].Name}";

			// File.Copy without the overwrite flag throws when the target exists, so an existing
			// file is deleted first.
			if (File.Exists(path))
				File.Delete(path);
			
			File.Copy(newAudioFiles[i].FullName, path);
		}
		
		DebugEx.Log($"Ready: {rootAudioDirectory.FullName}");
	}

	static FileInfo[] GetAudioFiles(DirectoryInfo newAudioDirectory)
	{
		// Only top-level files are listed, and every file is taken whatever its extension.
		var audioPaths = Directory.GetFiles(newAudioDirectory.FullName);

		var result = new FileInfo[audioPaths.Length];
		for (int i = 0; i < result.Length; i++)
			result[i] = new FileInfo(audioPaths[i]);

		return result;
	}
	
	DirectoryInfo[] GetDirectories(string pathToDirectory)
	{
		// A relative path such as pathToRootAudio resolves against the process working directory.
		var directories = Directory.GetDirectories(pathToDirectory);

		var result = new DirectoryInfo[directories.Length];
		for (int i = 0; i < result.Length; i++)
			result[i] = new DirectoryInfo(directories[i]);
		
		return result;
	}
}
