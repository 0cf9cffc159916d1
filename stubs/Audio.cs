// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio) and Animator. Nothing sounds or
// animates: sources keep their clip, pitch, volume and loop, play and stop, start a scheduled
// play when AudioSettings.dspTime reaches it and advance timeSamples while playing; the mixer
// keeps its exposed values; an animator keeps the state it was told to play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        /// <summary>A silent placeholder of that many samples.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public static class AudioSettings
    {
        /// <summary>Unscaled seconds since the start.</summary>
        public static double dspTime => Engine.unscaledTime;
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour, ITicked
    {
        private double position;
        private double scheduledAt = -1;
        private bool playing;
        internal readonly List<(AudioClip clip, float pitch)> oneShots = new List<(AudioClip, float)>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying => playing || scheduledAt >= 0;
        internal int playCount;

        public int timeSamples
        {
            get => clip == null ? 0 : (int)(position * clip.frequency);
            set => position = clip == null ? 0 : (double)value / clip.frequency;
        }

        public void Play() { playing = true; position = 0; scheduledAt = -1; playCount++; }
        public void Stop() { playing = false; position = 0; scheduledAt = -1; }
        public void PlayScheduled(double time) { playing = false; position = 0; scheduledAt = time; }
        /// <summary>
        /// volumeScale is ignored here; the stub only records the clip with the current pitch.
        /// Unity plays the clip once, at the source volume times volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) => oneShots.Add((oneShot, pitch));

        void ITicked.Tick(float unscaledDelta, float scaledDelta)
        {
            if (scheduledAt >= 0 && AudioSettings.dspTime >= scheduledAt)
            {
                position = (AudioSettings.dspTime - scheduledAt) * pitch;
                scheduledAt = -1;
                playing = true;
                playCount++;
            }
            else if (playing && !AudioListener.pause)
            {
                position += unscaledDelta * pitch;
            }
            if (playing && clip != null && position >= clip.length)
            {
                if (loop) position %= clip.length;
                else Stop();
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name || state == "Base Layer." + name || "Base Layer." + state == name;
    }

    public sealed class Animator : Behaviour
    {
        private string state = "";

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            state = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { state = state };
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixer : Object
    {
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and true is returned here. Unity's SetFloat returns false for a name
        /// that is not an exposed parameter, and its GetFloat reads exposed parameters that were
        /// never set, where this GetFloat returns false.
        /// </summary>
        public bool SetFloat(string name, float value) { exposed[name] = value; return true; }
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}
