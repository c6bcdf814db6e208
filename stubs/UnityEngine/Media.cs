// Stand-in for the Unity engine, which can't be had here: materials, sound and particles, kept as
// state that can be read, since nothing is drawn or heard.
using System;

namespace UnityEngine {
    public class Material : Object {
        public Color color = new Color(1, 1, 1);
        internal MeshRenderer owner;

        public Material() { }

        public Material(Material source) {
            name = source.name;
            color = source.color;
        }
    }

    public class MeshRenderer : Behaviour {
        Material assigned;

        // Reading it gives this renderer its own copy of what was assigned, as in the engine.
        public Material material {
            get {
                if (assigned != null && assigned.owner != this)
                    assigned = new Material(assigned) { name = assigned.name + " (Instance)", owner = this };
                return assigned;
            }
            set => assigned = value;
        }

        public Material sharedMaterial {
            get => assigned;
            set => assigned = value;
        }
    }

    public class AudioClip : Object {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = lengthSamples / (float)frequency };
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool loop;
        float playStart = float.NegativeInfinity, shotsEnd = float.NegativeInfinity;
        bool playing;

        public bool isPlaying => Time.time < shotsEnd ||
            (playing && clip != null && (loop || Time.time < playStart + clip.length));

        public void Play() {
            playing = true;
            playStart = Time.time;
        }

        public void Stop() {
            playing = false;
            shotsEnd = float.NegativeInfinity;
        }

        /// <summary>
        /// volumeScale is ignored here, unlike Unity, where it scales the loudness of the shot.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) {
            shotsEnd = Math.Max(shotsEnd, Time.time + clip.length);
        }
    }

    public class ParticleSystem : Component {
        public float duration = 1;
        float playStart = float.NegativeInfinity;

        public bool isPlaying => Time.time < playStart + duration;

        public void Play() {
            playStart = Time.time;
        }
    }
}
