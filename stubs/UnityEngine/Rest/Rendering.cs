// Stand-in for Unity's renderers, materials, shaders, meshes and lights: they keep the values set on them (renderer materials instanced on first read, as Unity does) and draw nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        private Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public bool castShadows
        {
            get => shadowCastingMode != ShadowCastingMode.Off;
            set => shadowCastingMode = value ? ShadowCastingMode.On : ShadowCastingMode.Off;
        }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                Material[] m = sharedMaterials;
                if (m.Length == 0)
                    m = new Material[1];
                m[0] = value;
                m_Materials = m;
            }
        }

        public Material[] sharedMaterials
        {
            get => m_Materials == null ? new Material[0] : (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material material
        {
            get
            {
                Own();
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                Own();
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        private void Own()
        {
            Material[] m = sharedMaterials;
            for (int i = 0; i < m.Length; i++)
            {
                if (m[i] != null && m[i].m_Owner != GetInstanceID())
                    m[i] = new Material(m[i]) { name = m[i].name + " (Instance)", m_Owner = GetInstanceID() };
            }
            m_Materials = m;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            properties.Clear();
            if (blocks.TryGetValue(materialIndex, out MaterialPropertyBlock kept))
                properties.CopyFrom(kept);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            blocks.Remove(materialIndex);
            if (properties != null)
            {
                blocks[materialIndex] = new MaterialPropertyBlock();
                blocks[materialIndex].CopyFrom(properties);
            }
        }

        internal Bounds MeshBounds(Mesh mesh)
        {
            if (mesh == null)
                return new Bounds(transform.position, Vector3.zero);
            Bounds local = mesh.bounds;
            return Collider.WorldBounds(transform, local.center, local.size);
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return MeshBounds(filter != null ? filter.sharedMesh : null);
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => MeshBounds(sharedMesh);
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, Mathf.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();
        public void Clear() => values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) => values = new Dictionary<int, object>(other.values);

        private void Set(int id, object value) => values[id] = value;
        private T Get<T>(int id) => values.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => Set(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public void SetInt(string name, int value) => Set(Shader.PropertyToID(name), (float)value);
        public void SetColor(string name, Color value) => Set(Shader.PropertyToID(name), value);
        public void SetTexture(string name, Texture value) => Set(Shader.PropertyToID(name), value);
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);
    }

    public class Material : Object
    {
        private MaterialPropertyBlock values = new MaterialPropertyBlock();
        private string[] keywords = new string[0];
        private int m_RenderQueue = -1;
        internal int m_Owner;

        private Material()
        {
            shader = Shader.Find("Standard");
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_RenderQueue = source.m_RenderQueue;
            values = source.values;
            keywords = source.keywords;
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        private void Edit(System.Action<MaterialPropertyBlock> change)
        {
            MaterialPropertyBlock b = new MaterialPropertyBlock();
            b.CopyFrom(values);
            change(b);
            values = b;
        }

        public void SetFloat(string name, float value) => Edit(b => b.SetFloat(name, value));
        public void SetFloat(int nameID, float value) => Edit(b => b.SetFloat(nameID, value));
        public void SetInt(string name, int value) => Edit(b => b.SetInt(name, value));
        public void SetColor(string name, Color value) => Edit(b => b.SetColor(name, value));
        public void SetTexture(string name, Texture value) => Edit(b => b.SetTexture(name, value));
        public float GetFloat(string name) => values.GetFloat(name);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => values.values.ContainsKey(nameID) ? values.GetColor(nameID) : Color.white;
        public Texture GetTexture(string name) => values.GetTexture(name);
        public Texture GetTexture(int nameID) => values.GetTexture(nameID);
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        private Shader() { }

        /// <summary>
        /// Every name yields a shader in this stub, made on first request and then reused for that
        /// name; Unity's Shader.Find returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null)
                return null;
            lock (found)
            {
                if (!found.TryGetValue(name, out Shader shader) || shader == null)
                    found[name] = shader = new Shader { name = name };
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                    ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_UV = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[][] subMeshes = { new int[0] };
        internal int m_Owner;

        public Mesh() { name = ""; }

        internal Mesh(Mesh source)
        {
            name = source.name;
            m_Vertices = source.vertices;
            m_Normals = source.normals;
            m_UV = source.uv;
            m_Colors = source.colors;
            subMeshes = source.subMeshes;
            bounds = source.bounds;
        }

        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])value.Clone(); }

        public int subMeshCount
        {
            get => subMeshes.Length;
            set => subMeshes = Enumerable.Range(0, value).Select(i => i < subMeshes.Length ? subMeshes[i] : new int[0]).ToArray();
        }

        /// <summary>
        /// Bounds are left as they were in this stub, whereas Unity's SetTriangles recalculates
        /// them by default. Call RecalculateBounds after changing geometry here.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            int[][] copy = (int[][])subMeshes.Clone();
            copy[submesh] = (int[])triangles.Clone();
            subMeshes = copy;
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_Colors = new Color[0];
            subMeshes = new[] { new int[0] };
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices)
                b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            foreach (int[] tris in subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a);
                    n[tris[i]] += face;
                    n[tris[i + 1]] += face;
                    n[tris[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            m_Normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || sharedMesh.m_Owner != GetInstanceID())
                    sharedMesh = sharedMesh == null ? new Mesh { m_Owner = GetInstanceID() } : new Mesh(sharedMesh) { name = sharedMesh.name + " Instance", m_Owner = GetInstanceID() };
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public class ReflectionProbe : Behaviour
    {
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Material skybox { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class Tree : Component
    {
    }

    public static class GL
    {
        public static void ClearWithSkybox(bool clearDepth, Camera camera) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class ColorUtility
    {
        private static readonly Dictionary<string, string> named = new Dictionary<string, string>
        {
            ["red"] = "FF0000", ["cyan"] = "00FFFF", ["blue"] = "0000FF", ["darkblue"] = "0000A0", ["lightblue"] = "ADD8E6",
            ["purple"] = "800080", ["yellow"] = "FFFF00", ["lime"] = "00FF00", ["fuchsia"] = "FF00FF", ["white"] = "FFFFFF",
            ["silver"] = "C0C0C0", ["grey"] = "808080", ["black"] = "000000", ["orange"] = "FFA500", ["brown"] = "A52A2A",
            ["maroon"] = "800000", ["green"] = "008000", ["olive"] = "808000", ["navy"] = "000080", ["teal"] = "008080",
            ["aqua"] = "00FFFF", ["magenta"] = "FF00FF",
        };

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString))
                return false;
            string hex;
            if (htmlString[0] == '#')
                hex = htmlString.Substring(1);
            else if (!named.TryGetValue(htmlString.ToLowerInvariant(), out hex))
                return false;
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(ch => new string(ch, 2)));
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out uint v))
                return false;
            if (hex.Length == 6)
                v = (v << 8) | 0xFF;
            color = new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    public class Gradient
    {
        public GradientMode mode { get; set; }
    }
}
