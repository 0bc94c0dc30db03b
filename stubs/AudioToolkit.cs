// Stand-in for the audio toolkit (global namespace). There is no audio device: a sound asked for
// is printed and counts as playing until it is stopped or its clip length has passed. No clip
// data is here, so every clip counts as one second long.
using System.Collections.Generic;
using UnityEngine;

public class AudioObject
{
    internal readonly string id;
    internal readonly float start;
    internal bool stopped;

    internal AudioObject(string id) { this.id = id; start = Time.time; }

    public float clipLength { get { return 1f; } }
    public float volume { get; set; } = 1f;

    public void Stop(float fadeOut) { stopped = true; }
}

public static class AudioController
{
    static readonly List<AudioObject> playing = new List<AudioObject>();
    static AudioObject music;

    public static AudioObject Play(string audioID)
    {
        Engine.Log("[sound] " + audioID);
        var audio = new AudioObject(audioID);
        playing.Add(audio);
        return audio;
    }

    public static AudioObject PlayMusic(string audioID)
    {
        Engine.Log("[music] " + audioID);
        music = new AudioObject(audioID);
        return music;
    }

    public static bool IsPlaying(string audioID)
    {
        playing.RemoveAll(a => a.stopped || Time.time >= a.start + a.clipLength);
        return playing.Exists(a => a.id == audioID) || (music != null && !music.stopped && music.id == audioID);
    }

    public static void Stop(string audioID) { Stop(audioID, 0f); }

    public static void Stop(string audioID, float fadeOut)
    {
        playing.ForEach(a => { if (a.id == audioID) a.stopped = true; });
        if (music != null && music.id == audioID) music.stopped = true;
    }

    public static void StopMusic(float fadeOut)
    {
        if (music != null) music.stopped = true;
    }
}
