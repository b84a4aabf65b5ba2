using UnityEngine;

namespace Samoyed.UI
{
    /// <summary>
    /// The background music: one source that lives across scenes, its volume the "BGM" pref
    /// (VolumeChanger); playing the clip that already plays leaves it running.
    /// </summary>
    public static class AudioHandler
    {
        static AudioSource Source;

        public static void PlayBGM(AudioClip clip)
        {
            if (!Source)
            {
                var obj = new GameObject("BGM");
                Object.DontDestroyOnLoad(obj);
                Source = obj.AddComponent<AudioSource>();
                obj.AddComponent<VolumeChanger>().Key = "BGM";
            }
            if (Source.clip == clip && Source.isPlaying) return;
            Source.clip = clip;
            Source.Play();
        }
    }
}
