// Stand-in for the game engine's rendering side (UnityEngine): textures, sprites, meshes, shaders,
// materials, renderers, particles, lights, post-processing and UnityEvent. These are only seen, so
// they just hold the values set on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Mesh : Object { }
    public class Shader : Object { }

    public class Sprite : Object
    {
        private Texture2D textureValue;
        /// <summary>The texture the sprite is cut from; the asset loader may set it, else one named as the sprite.</summary>
        public Texture2D texture { get => textureValue ?? (textureValue = new Texture2D { name = name }); internal set => textureValue = value; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        private List<string> keywords = new List<string>();
        public Shader shader;

        /// <summary>For the asset loader.</summary>
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            textures = new Dictionary<string, Texture>(source.textures);
            textureScales = new Dictionary<string, Vector2>(source.textureScales);
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            keywords = new List<string>(source.keywords);
        }
        internal override Object CloneAsset() => new Material(this);

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public string[] shaderKeywords { get => keywords.ToArray(); set => keywords = new List<string>(value ?? new string[0]); }

        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var v) ? v : null;
        public void SetTextureScale(string name, Vector2 value) => textureScales[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var v) ? v : default;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[1];
        // This renderer's own copies, made on the first read of material(s); a clone makes its own.
        private Material[] own = new Material[1];

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) sharedMaterials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); own = new Material[m_Materials.Length]; }
        }
        /// <summary>This renderer's own instance: the first read copies the shared material and uses the copy from then on.</summary>
        public Material material
        {
            get => m_Materials.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get => Enumerable.Range(0, m_Materials.Length).Select(Own).ToArray();
            set => sharedMaterials = value;
        }

        private Material Own(int i)
        {
            if (own.Length != m_Materials.Length) Array.Resize(ref own, m_Materials.Length);
            var shared = m_Materials[i];
            if (!shared) return null;
            if (!ReferenceEquals(own[i], shared)) m_Materials[i] = own[i] = new Material(shared) { name = shared.name + " (Instance)" };
            return own[i];
        }
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }
    public class ParticleSystemRenderer : Renderer { public Material trailMaterial; }

    public class ParticleSystem : Component
    {
        /// <summary>Play time in seconds of a system whose data gives none.</summary>
        private const float DefaultDuration = 1f;
        [SerializeField] private float simulationSpeed = 1f, duration = DefaultDuration, startLifetime = DefaultDuration;
        [SerializeField] private bool loop;

        public MainModule main => new MainModule(this);

        /// <summary>A view that reads and writes through to its particle system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
            public float duration { get => system.duration; set => system.duration = value; }
            public float startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public bool loop { get => system.loop; set => system.loop = value; }
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float range = 10f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessProfile : ScriptableObject { }

    public class PostProcessVolume : MonoBehaviour
    {
        /// <summary>
        /// Plain field, separate from sharedProfile. In the post-processing library, the profile
        /// getter makes an instance copy of sharedProfile on first access and returns that copy.
        /// </summary>
        public PostProcessProfile profile;
        public PostProcessProfile sharedProfile;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>The listeners wired in the editor; the stand-in keeps none.</summary>
    [Serializable]
    public class PersistentCallGroup { }

    [Serializable]
    public class UnityEvent
    {
        public PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();
        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>
        /// Calls only the runtime listeners. There is no AddListener here, so the list stays empty.
        /// Unity's Invoke also calls the persistent calls set in the editor, which this stub never
        /// holds or runs.
        /// </summary>
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }
}
