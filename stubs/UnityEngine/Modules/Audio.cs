// Stand-in for the Unity engine: audio. Sources hold their clip and play state (a clip plays out its length in unscaled game time); nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
    }

    public class AudioBehaviour : Behaviour { }

    public class AudioSource : AudioBehaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private double m_StartedAt;     // unscaled time at which the clip's start would have played
        private float m_PausedPosition;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        private static double Now { get { return Time.unscaledTime; } }

        private float Played()
        {
            if (m_Paused) return m_PausedPosition;
            return (float)((Now - m_StartedAt) * Math.Abs(pitch));
        }

        /// <summary>True from Play until Stop, or until a clip that does not loop has played out its length.</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || clip == null) return false;
                if (loop) return true;
                if (Played() < clip.length) return true;
                m_Playing = false;
                return false;
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing || clip == null) return 0f;
                float t = Played();
                return loop && clip.length > 0f ? t % clip.length : Math.Min(t, clip.length);
            }
            set
            {
                float p = Math.Abs(pitch) > 0f ? Math.Abs(pitch) : 1f;
                m_StartedAt = Now - value / p;
                m_PausedPosition = value;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            m_Playing = true; m_Paused = false; m_StartedAt = Now;
        }

        public void Stop() { m_Playing = false; m_Paused = false; }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedPosition = Played();
            m_Paused = true;
        }

        // One-shots mix over the source without changing its clip or play state.
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly HeldMap<string, float> m_Parameters = new HeldMap<string, float>();

        /// <summary>For the host and the tests: the exposed parameters a mixer asset would declare.</summary>
        public void ExposeParameter(string name, float value) { m_Parameters[name] = value; }

        // Parameters the asset exposes are set and read; here every name set once is exposed.
        public bool SetFloat(string name, float value) { m_Parameters[name] = value; return true; }

        public AudioMixerSnapshot currentSnapshot { get; internal set; }
    }

    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        private AudioMixer m_Mixer;

        public void TransitionTo(float timeToReach)
        {
            if (m_Mixer != null) m_Mixer.currentSnapshot = this;
        }
    }
}
