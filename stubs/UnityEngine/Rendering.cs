// Stand-in for Unity's renderers, Animator, ParticleSystem and AudioSource: they keep the state the code sets and draw or
// play nothing, so the host's screen can show it.
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Unlike Unity, setting enabled here only changes this field, and no rendering toggles.
    /// </summary>
    public class Renderer : Component {
        public bool enabled = true;
        public int sortingOrder;
    }

    public sealed class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    /// <summary>Keeps the last trigger set.</summary>
    public sealed class Animator : Behaviour {
        public string lastTrigger { get; private set; }

        /// <summary>
        /// Only the last name is kept here; unlike Unity, no animator state changes.
        /// </summary>
        public void SetTrigger(string name) { lastTrigger = name; }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component { }

    public sealed class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        /// <summary>
        /// True from Play (with a clip) until Stop. The clips are blank: one that does not loop has ended once a frame has run
        /// after its Play (as a zero-length clip in Unity); a looping one plays on.
        /// </summary>
        public bool isPlaying { get { return playing && (loop || Time.frameCount == playFrame); } }

        /// <summary>The clips that Play started here, oldest first (nothing is heard; the host's screen lists them).</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();

        bool playing;
        int playFrame;

        public void Play() {
            playing = clip != null;
            playFrame = Time.frameCount;
            if (playing) played.Add(clip);
        }

        public void Stop() { playing = false; }
    }
}
