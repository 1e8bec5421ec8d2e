/*
 * Plays sound effects and music by clip name, using AudioSources placed under child objects of
 * this manager. Awake collects the sources under "MusicSource" and "SoundSource", then maps each
 * source's clip name to its array index. PlaySound and PlayMusic look a name up and hand that
 * source to SoundManager's extension methods, one-shot for effects and looping for music. Start
 * sets SoundManager's global volumes and level-load behaviour. A name with no entry is ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Kernal
{
    public class SoundManagerAddOne : MonoBehaviour
    {
        /// <summary>
        /// Keys are clip names and values are indexes into SoundAudioSources and MusicAudioSources;
        /// both maps are filled once, in InitDic.
        /// </summary>
        Dictionary<string, int> _DicSoundIndex = new Dictionary<string, int>();
        Dictionary<string, int> _DicMusicIndex = new Dictionary<string, int>();

        /// <summary>
        /// the singleton instance of SoundManagerAddOne
        /// </summary>
        public static SoundManagerAddOne Instance;

        AudioSource[] SoundAudioSources;
        AudioSource[] MusicAudioSources;

        /// <summary>
        /// The component sits on the sound manager's object, which is kept across scene loads.
        /// Instance is set here, where engine calls are allowed, not when the type is first used.
        /// The order matters here: InitDic reads the arrays that InitAudioAndMusicSource fills.
        /// </summary>
        void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            InitAudioAndMusicSource();

            InitDic();
        }

        void Start()
        {
            InitSoundManager();
        }

        internal void PlaySound(string name)
        {
            int index;
            if (!_DicSoundIndex.TryGetValue(name, out index))
                return;

            // LoadAudio can replace the arrays after the maps are built, so a stored index may
            // point past a shorter array; such a call does nothing.
            if (index >= SoundAudioSources.Length) return;
            // The clip played is the one already assigned to that source, not one looked up by
            // name.
            SoundAudioSources[index].PlayOneShotSoundManaged(SoundAudioSources[index].clip);
        }

        internal void PlayMusic(string name)
        {
            int index;
            if (!_DicMusicIndex.TryGetValue(name, out index))
                return;

            if (index >= MusicAudioSources.Length) return;
            MusicAudioSources[index].PlayLoopingMusicManaged(1.0f, 1.0f, true);
        }

        internal void StopMusicAndSound()
        {
            SoundManager.StopAll();
        }

        void InitSoundManager()
        {
            // Sounds stop on level load by default; PersistToggleChanged can later invert this.
            SoundManager.StopSoundsOnLevelLoad = true;
            SoundManager.SoundVolume = 1;
            SoundManager.MusicVolume = 1;
        }

        void InitDic()
        {
            //简历sound fx 字典
            for (int i = 0; i < SoundAudioSources.Length; i++)
            {
                // Dictionary.Add throws on a repeated clip name, and a source with no clip throws
                // here too, which stops the rest of Awake.
                _DicSoundIndex.Add(SoundAudioSources[i].clip.name, i);
            }
            for (int i = 0; i < MusicAudioSources.Length; i++)
            {
                _DicMusicIndex.Add(MusicAudioSources[i].clip.name, i);
            }
        }

        void InitAudioAndMusicSource()
        {
            // Find checks direct children by exact name; if either child is absent, reading its
            // childCount below throws.
            Transform musicTransform = this.transform.Find("MusicSource");
            Transform soundTransform = this.transform.Find("SoundSource");

            List<AudioSource> musicList = new List<AudioSource>();
            List<AudioSource> soundList = new List<AudioSource>();

            for (int i = 0; i < musicTransform.childCount; i++)
            {
                // A child without an AudioSource adds a null entry, which later fails in InitDic
                // when its clip is read.
                musicList.Add(musicTransform.GetChild(i).GetComponent<AudioSource>());
            }

            for (int i = 0; i < soundTransform.childCount; i++)
            {
                soundList.Add(soundTransform.GetChild(i).GetComponent<AudioSource>());
            }

            MusicAudioSources = musicList.ToArray();
            SoundAudioSources = soundList.ToArray();
        }
        public void PersistToggleChanged(bool isOn)
        {
            // Toggle on means sounds keep playing across level loads.
            SoundManager.StopSoundsOnLevelLoad = !isOn;
        }

        void LoadAudio()
        {
            // Only the arrays are rebuilt here; the name maps keep the indexes from InitDic.
            SoundAudioSources = LoadAllAudio("Sounds").ToArray();
            MusicAudioSources = LoadAllAudio("Music").ToArray();
        }

        List<AudioSource> LoadAllAudio(string path)
        {
            // Every loaded clip gets its own new AudioSource, and all of them go on this one
            // "AudioSource" child.
            GameObject SoundAudioObj = this.transform.Find("AudioSource").gameObject;

            string dataPath = Application.dataPath + "/Resources/" + path;
            List<AudioSource> list = new List<AudioSource>();
            // When the folder does not exist, an empty list is returned and the matching array
            // becomes empty.
            if (Directory.Exists(dataPath))
            {
                DirectoryInfo direction = new DirectoryInfo(dataPath);
                FileInfo[] files = direction.GetFiles("*", SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    // Both .meta and .ogg files are skipped, so only other audio formats get a
                    // source.
                    if (files[i].Name.EndsWith(".meta") || files[i].Name.EndsWith(".ogg")) { continue; }

                    AudioSource audioSource = SoundAudioObj.AddComponent<AudioSource>();

                    // Resources.Load takes a path without an extension, so "hit.wav" in Sounds is
                    // loaded as "Sounds/hit".
                    string name = files[i].Name.Substring(0, files[i].Name.LastIndexOf("."));

                    audioSource.clip = Resources.Load<AudioClip>(path + "/" + name);
                    list.Add(audioSource);
                }
            }
            return list;
        }
    }

}
