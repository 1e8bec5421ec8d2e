// Replacement for the sound-manager plug-in: volumes, StopAll, the scene-reset rule and the AudioSource extensions.
using System.Collections.Generic;
using UnityEngine;

public static class SoundManager
{
    private static float _SoundVolume = 1f;
    private static float _MusicVolume = 1f;
    private static bool _StopSoundsOnLevelLoad = true;
    // Every source it started, with whether that source plays persistent music.
    private static readonly Dictionary<AudioSource, bool> _Started = new Dictionary<AudioSource, bool>();

    static SoundManager()
    {
        Host.SceneResetting += OnSceneResetting;
    }

    public static float SoundVolume { get => _SoundVolume; set => _SoundVolume = value; }
    public static float MusicVolume { get => _MusicVolume; set => _MusicVolume = value; }
    public static bool StopSoundsOnLevelLoad { get => _StopSoundsOnLevelLoad; set => _StopSoundsOnLevelLoad = value; }

    public static void StopAll()
    {
        Stop(s => true);
    }

    internal static void Track(AudioSource source, bool persistentMusic)
    {
        _Started[source] = persistentMusic;
    }

    // Persistent music always goes on; sounds and other music stop when StopSoundsOnLevelLoad asks for it.
    private static void OnSceneResetting()
    {
        if (_StopSoundsOnLevelLoad)
        {
            Stop(persistent => !persistent);
        }
    }

    private static void Stop(System.Func<bool, bool> which)
    {
        foreach (var pair in new List<KeyValuePair<AudioSource, bool>>(_Started))
        {
            if (which(pair.Value))
            {
                _Started.Remove(pair.Key);
                if (pair.Key != null)
                {
                    pair.Key.Stop();
                }
            }
        }
    }
}

public static class SoundManagerExtensions
{
    public static void PlayOneShotSoundManaged(this AudioSource source, AudioClip clip)
    {
        SoundManager.Track(source, false);
        source.PlayOneShot(clip, SoundManager.SoundVolume);
    }

    // Fading is not modelled: the music starts at its full volume at once.
    public static void PlayLoopingMusicManaged(this AudioSource source, float volumeScale, float fadeSeconds, bool persist)
    {
        SoundManager.Track(source, persist);
        source.loop = true;
        source.volume = volumeScale * SoundManager.MusicVolume;
        source.Play();
    }
}
