// Stand-in for the engine's renderers and materials (UnityEngine.Renderer, MeshRenderer, LineRenderer, TrailRenderer, Projector, Material, MaterialPropertyBlock, Shader, QualitySettings, UnityEngine.Rendering): values only, draws nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    public static class QualitySettings
    {
        /// <summary>
        /// These are plain fields, so setting them changes nothing else here; Unity applies them to
        /// rendering.
        /// </summary>
        public static ShadowQuality shadows = ShadowQuality.All;
        public static int antiAliasing = 2;
        public static int vSyncCount = 1;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        // A stable id per property name, shared by materials and property blocks.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        /// <summary>
        /// Any name gives a shader here, made and cached on the first call; Unity's Shader.Find
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    // Property values by id; colours and vectors share one table, as in the engine.
    internal sealed class PropertyValues
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        internal PropertyValues Copy()
        {
            var c = new PropertyValues();
            foreach (var p in floats) c.floats[p.Key] = p.Value;
            foreach (var p in vectors) c.vectors[p.Key] = p.Value;
            foreach (var p in textures) c.textures[p.Key] = p.Value;
            return c;
        }

        internal bool Has(int id) => floats.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id);
        internal bool Empty => floats.Count == 0 && vectors.Count == 0 && textures.Count == 0;
        internal void Clear() { floats.Clear(); vectors.Clear(); textures.Clear(); }
        internal float Float(int id) => floats.TryGetValue(id, out float f) ? f : 0f;
        internal Vector4 Vector(int id) => vectors.TryGetValue(id, out Vector4 v) ? v : Vector4.zero;
        internal Texture Tex(int id) => textures.TryGetValue(id, out Texture t) ? t : null;
    }

    public class Material : Object
    {
        internal PropertyValues values = new PropertyValues();
        readonly HashSet<string> keywords = new HashSet<string>();
        internal Renderer instanceOwner;

        public Shader shader;
        /// <summary>
        /// Starts at a fixed 2000 whatever the shader; in Unity, a material with no queue of its
        /// own reports its shader's queue.
        /// </summary>
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            values = source.values.Copy();
            keywords = new HashSet<string>(source.keywords);
        }

        static readonly int ColorId = Shader.PropertyToID("_Color");
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        public Color color { get { return GetColor(ColorId); } set { SetColor(ColorId, value); } }
        public Texture mainTexture { get { return GetTexture(MainTexId); } set { SetTexture(MainTexId, value); } }

        /// <summary>
        /// True here only once a value has been set under that id, and unset gets give 0, a zero
        /// vector or null; Unity asks the shader, which also supplies default values.
        /// </summary>
        public bool HasProperty(string name) => values.Has(Shader.PropertyToID(name));
        public bool HasProperty(int id) => values.Has(id);

        public void SetFloat(string name, float value) => values.floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => values.floats[id] = value;
        public float GetFloat(string name) => values.Float(Shader.PropertyToID(name));
        public float GetFloat(int id) => values.Float(id);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => values.vectors[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => values.vectors[id] = value;
        public Color GetColor(string name) => values.Vector(Shader.PropertyToID(name));
        public Color GetColor(int id) => values.Vector(id);
        public void SetVector(string name, Vector4 value) => values.vectors[Shader.PropertyToID(name)] = value;
        public void SetVector(int id, Vector4 value) => values.vectors[id] = value;
        public Vector4 GetVector(string name) => values.Vector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => values.Vector(id);
        public void SetTexture(string name, Texture value) => values.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => values.textures[id] = value;
        public Texture GetTexture(string name) => values.Tex(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => values.Tex(id);
    }

    public sealed class MaterialPropertyBlock
    {
        internal PropertyValues values = new PropertyValues();

        public void Clear() => values.Clear();

        public void SetFloat(string name, float value) => values.floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => values.floats[id] = value;
        public float GetFloat(string name) => values.Float(Shader.PropertyToID(name));
        public float GetFloat(int id) => values.Float(id);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => values.vectors[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => values.vectors[id] = value;
        public Color GetColor(string name) => values.Vector(Shader.PropertyToID(name));
        public Color GetColor(int id) => values.Vector(id);
        public void SetVector(string name, Vector4 value) => values.vectors[Shader.PropertyToID(name)] = value;
        public void SetVector(int id, Vector4 value) => values.vectors[id] = value;
        public Vector4 GetVector(string name) => values.Vector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => values.Vector(id);
        public void SetTexture(string name, Texture value) => values.textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int id, Texture value) => values.textures[id] = value;
        public Texture GetTexture(string name) => values.Tex(Shader.PropertyToID(name));
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
        [SerializeField] Material[] m_Materials = new Material[0];
        // Replaced, never changed in place, so clones may share it safely.
        PropertyValues block;

        /// <summary>
        /// Unity's isVisible is true only while some camera renders the object; here it just
        /// follows enabled and the object's active state.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                var m = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                m[0] = value;
                m_Materials = m;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The renderer's own copies: made on first use, as the engine does.
        public Material material
        {
            get { return m_Materials.Length > 0 ? materials[0] : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                bool changed = false;
                var m = (Material[])m_Materials.Clone();
                for (int i = 0; i < m.Length; i++)
                {
                    if (m[i] == null || m[i].instanceOwner == this) continue;
                    m[i] = new Material(m[i]) { name = m[i].name + " (Instance)", instanceOwner = this };
                    changed = true;
                }
                if (changed) m_Materials = m;
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = properties?.values.Copy(); }
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.values = block != null ? block.Copy() : new PropertyValues();
        }

        // World-space box around what the renderer shows.
        public virtual Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return Mesh.TransformBounds(mesh.bounds, transform.localToWorldMatrix);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public float widthMultiplier = 1f;
        public bool useWorldSpace = true;
        public bool loop;

        public int positionCount
        {
            get { return positions.Length; }
            set
            {
                var p = new Vector3[System.Math.Max(0, value)];
                System.Array.Copy(positions, p, System.Math.Min(p.Length, positions.Length));
                positions = p;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            var p = (Vector3[])positions.Clone();
            p[index] = position;
            positions = p;
        }
        public Vector3 GetPosition(int index) => positions[index];
        public int GetPositions(Vector3[] results)
        {
            int n = System.Math.Min(results.Length, positions.Length);
            System.Array.Copy(positions, results, n);
            return n;
        }

        /// <summary>
        /// Covers the points only and ignores widthMultiplier; Unity's line bounds also take in the
        /// line's width.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                if (positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(ToWorld(positions[0]), Vector3.zero);
                foreach (var p in positions) b.Encapsulate(ToWorld(p));
                return b;
            }
        }

        Vector3 ToWorld(Vector3 p) => useWorldSpace ? p : transform.TransformPoint(p);
    }

    /// <summary>
    /// Uses the base bounds, so without a MeshFilter its box is a zero-size point at its position;
    /// Unity's trail bounds cover the trail's points.
    /// </summary>
    public class TrailRenderer : Renderer
    {
        public bool emitting = true;
        public float time = 5f;
        public float widthMultiplier = 1f;

        // Clears the trail; no trail points are kept, as nothing is drawn.
        public void Clear() { }
    }

    public class Projector : Behaviour
    {
        public Material material;
        public bool orthographic;
        public float orthographicSize = 10f;
        public float fieldOfView = 60f;
        public float aspectRatio = 1f;
        public float nearClipPlane = 0.1f;
        public float farClipPlane = 100f;
    }
}
