// Stand-in for the Unity engine (UnityEngine): AudioClip and AudioSource (no sound; playing advances time with the loop).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds; settable here so that scenes can make placeholder clips.</summary>
        public float length { get; set; }
        public AudioClip() { }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> playing = new List<AudioSource>();
        [NonSerialized] float delay;
        [NonSerialized] bool playingNow;

        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop, mute, playOnAwake = true;
        public float time;
        public bool isPlaying { get { return playingNow; } }

        public void Play() { PlayDelayed(0); }
        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            this.delay = delay;
            time = 0;
            playingNow = true;
            if (!playing.Contains(this)) playing.Add(this);
        }
        public void Stop() { playingNow = false; time = 0; playing.Remove(this); }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }

        /// <summary>Moves every playing source on by dt; a clip that is not looped stops at its end.</summary>
        internal static void Advance(float dt)
        {
            foreach (AudioSource s in playing.ToArray())
            {
                if (s.destroyed || s.clip == null) { s.Stop(); continue; }
                float step = dt - s.delay;
                s.delay = step < 0 ? -step : 0;
                if (step <= 0) continue;
                s.time += step;
                if (s.time < s.clip.length) continue;
                if (s.loop && s.clip.length > 0) s.time %= s.clip.length;
                else s.Stop();
            }
        }
    }
}
