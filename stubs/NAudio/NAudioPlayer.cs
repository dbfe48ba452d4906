// Stands in for NAudioPlayer (MP3 bytes to AudioClip through NAudio): nothing is decoded or played here, so the clip is an empty placeholder.
using UnityEngine;

public static class NAudioPlayer
{
    public static AudioClip FromMp3Data(byte[] data) => AudioClip.Create("mp3", 0, 1, 44100, false);
}
