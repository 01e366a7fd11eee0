// Stand-in for the Unity engine: audio. Sources hold their clip and play state (a clip plays out its length in unscaled game time); nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }

    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2,
    }

    public enum AudioSourceCurveType
    {
        CustomRolloff = 0,
        SpatialBlend = 1,
        ReverbZoneMix = 2,
        Spread = 3,
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2,
    }

    public enum AudioType
    {
        UNKNOWN = 0,
        ACC = 1,
        AIFF = 2,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20,
    }

    public sealed class AudioClip : Object
    {
        private float[] m_Data;

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public bool loadInBackground { get; set; }
        public bool preloadAudioData { get; set; } = true;
        public bool ambisonic { get { return false; } }
        public AudioClipLoadType loadType { get; set; }
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { loadState = AudioDataLoadState.Unloaded; return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var c = new AudioClip();
            c.name = name; c.samples = lengthSamples; c.channels = Math.Max(1, channels); c.frequency = frequency;
            c.m_Data = new float[Math.Max(0, lengthSamples) * c.channels];
            return c;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (m_Data == null) return false;
            Array.Copy(m_Data, Math.Min(offsetSamples * channels, m_Data.Length), data, 0, Math.Min(data.Length, Math.Max(0, m_Data.Length - offsetSamples * channels)));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (m_Data == null) return false;
            Array.Copy(data, 0, m_Data, Math.Min(offsetSamples * channels, m_Data.Length), Math.Min(data.Length, Math.Max(0, m_Data.Length - offsetSamples * channels)));
            return true;
        }
    }

    public class AudioBehaviour : Behaviour { }

    public class AudioSource : AudioBehaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private double m_StartedAt;     // real time at which the clip's start would have played
        private float m_PausedPosition;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        private readonly HeldMap<AudioSourceCurveType, AnimationCurve> m_Curves = new HeldMap<AudioSourceCurveType, AnimationCurve>();
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { m_Curves[type] = curve; }
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) { AnimationCurve c; return m_Curves.TryGetValue(type, out c) ? c : null; }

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

        public bool isVirtual { get { return false; } }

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

        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set { if (clip != null && clip.frequency > 0) time = (float)value / clip.frequency; }
        }

        public void Play()
        {
            if (clip == null) return;
            m_Playing = true; m_Paused = false; m_StartedAt = Now;
        }

        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            m_Playing = true; m_Paused = false; m_StartedAt = Now + delay;
        }
        public void PlayScheduled(double time) { Play(); }
        public void SetScheduledStartTime(double time) { }
        public void SetScheduledEndTime(double time) { }

        public void Stop() { m_Playing = false; m_Paused = false; }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedPosition = Played();
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            float p = Math.Abs(pitch) > 0f ? Math.Abs(pitch) : 1f;
            m_StartedAt = Now - m_PausedPosition / p;
            m_Paused = false;
        }

        // One-shots mix over the source without changing its clip or play state.
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }

    public enum FFTWindow
    {
        Rectangular = 0,
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5,
    }

    public class AudioListener : AudioBehaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public static void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }

    public class AudioReverbZone : Behaviour
    {
        public float minDistance { get; set; } = 10f;
        public float maxDistance { get; set; } = 15f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float lowpassResonanceQ { get; set; } = 1f;
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float highpassResonanceQ { get; set; } = 1f;
    }

    public static class AudioSettings
    {
        public static double dspTime { get { return Time.unscaledTime; } }
        public static int outputSampleRate { get { return 48000; } }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly HeldMap<string, float> m_Parameters = new HeldMap<string, float>();
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();
        private readonly List<AudioMixerSnapshot> m_Snapshots = new List<AudioMixerSnapshot>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }

        /// <summary>For the host and the tests: the exposed parameters a mixer asset would declare.</summary>
        public void ExposeParameter(string name, float value) { m_Parameters[name] = value; }

        // Parameters the asset exposes are set and read; here every name set once is exposed.
        public bool SetFloat(string name, float value) { m_Parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Parameters.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return m_Parameters.Remove(name); }

        public AudioMixerSnapshot FindSnapshot(string name) { return m_Snapshots.Find(s => s != null && s.name == name); }
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return m_Groups.FindAll(g => g != null && (string.IsNullOrEmpty(subPath) || g.name.Contains(subPath))).ToArray();
        }

        internal void AddGroup(AudioMixerGroup g) { m_Groups.Add(g); }
        internal void AddSnapshot(AudioMixerSnapshot s) { m_Snapshots.Add(s); }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots == null || snapshots.Length == 0) return;
            int best = 0;
            for (int i = 1; i < snapshots.Length && weights != null && i < weights.Length; i++) if (weights[i] > weights[best]) best = i;
            currentSnapshot = snapshots[best];
        }

        public AudioMixerSnapshot currentSnapshot { get; internal set; }
    }

    public enum AudioMixerUpdateMode
    {
        Normal = 0,
        UnscaledTime = 1,
    }

    public class AudioMixerGroup : Object
    {
        private AudioMixer m_Mixer;
        public AudioMixer audioMixer { get { return m_Mixer; } set { m_Mixer = value; if (value != null) value.AddGroup(this); } }
    }

    public class AudioMixerSnapshot : Object
    {
        private AudioMixer m_Mixer;
        public AudioMixer audioMixer { get { return m_Mixer; } set { m_Mixer = value; if (value != null) value.AddSnapshot(this); } }

        public void TransitionTo(float timeToReach)
        {
            if (m_Mixer != null) m_Mixer.currentSnapshot = this;
        }
    }
}
