// Stand-in for Unity's renderers, Animator, ParticleSystem and AudioSource: they keep the state the code sets and draw or
// play nothing, so the host's screen can show it.
namespace UnityEngine {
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

        public void SetTrigger(string name) { lastTrigger = name; }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component { }

    public sealed class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        /// <summary>True from Play (with a clip) until Stop; a looping or one-shot clip both count as playing.</summary>
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }
}
