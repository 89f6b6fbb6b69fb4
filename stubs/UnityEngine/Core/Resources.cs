// Stand-in for Unity's Resources: reads the Resources folder beside the program (text assets, the stand-in's JSON prefabs, blank art placeholders).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        private byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes, string name)
        {
            m_Bytes = bytes;
            this.name = name;
        }

        public string text
        {
            get
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public byte[] bytes => (byte[])m_Bytes.Clone();

        public override string ToString() => text;
    }

    public partial class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset => m_Asset;
    }

    public static partial class Resources
    {
        private static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".xml", ".csv", ".json", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        private static Dictionary<string, List<string>> s_Index;
        private static string s_IndexedRoot;
        internal static string s_Root;

        internal static string Root => s_Root ?? Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void ClearCache()
        {
            s_Cache.Clear();
            s_Prefabs.Clear();
            s_Index = null;
        }

        private static Dictionary<string, List<string>> Index
        {
            get
            {
                string root = Root;
                if (s_Index == null || s_IndexedRoot != root)
                {
                    s_IndexedRoot = root;
                    s_Index = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    if (Directory.Exists(root))
                    {
                        foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                        {
                            if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                            string key = Path.ChangeExtension(rel, null);
                            if (!s_Index.TryGetValue(key, out List<string> files))
                            {
                                s_Index[key] = files = new List<string>();
                            }
                            files.Add(file);
                        }
                    }
                }
                return s_Index;
            }
        }

        private static bool IsText(string file) => Array.IndexOf(s_TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0;
        private static bool IsPrefab(string file) => Path.GetExtension(file).Equals(".prefab", StringComparison.OrdinalIgnoreCase);

        private static Type ArtType(string file)
        {
            string typeName;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".bmp": case ".gif": case ".tif": case ".tiff": case ".exr": case ".hdr":
                    typeName = "UnityEngine.Texture2D";
                    break;
                case ".mat":
                    typeName = "UnityEngine.Material";
                    break;
                case ".wav": case ".ogg": case ".mp3": case ".aif": case ".aiff":
                    typeName = "UnityEngine.AudioClip";
                    break;
                case ".anim":
                    typeName = "UnityEngine.AnimationClip";
                    break;
                case ".controller":
                    typeName = "UnityEngine.RuntimeAnimatorController";
                    break;
                case ".shader":
                    typeName = "UnityEngine.Shader";
                    break;
                case ".mp4": case ".webm": case ".mov":
                    typeName = "UnityEngine.Video.VideoClip";
                    break;
                case ".fbx": case ".obj":
                    return typeof(GameObject);
                default:
                    return null;
            }
            return typeof(Object).Assembly.GetType(typeName) ?? typeof(Object).Assembly.GetType("UnityEngine." + typeName.Substring(typeName.LastIndexOf('.') + 1));
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || systemTypeInstance == null)
            {
                return null;
            }
            path = path.Replace('\\', '/').Trim('/');
            string cacheKey = systemTypeInstance.FullName + "|" + path.ToLowerInvariant();
            if (s_Cache.TryGetValue(cacheKey, out Object cached) && cached)
            {
                return cached;
            }
            if (!Index.TryGetValue(path, out List<string> files))
            {
                return null;
            }
            Object asset = LoadFrom(files, path, systemTypeInstance);
            if (asset != null)
            {
                s_Cache[cacheKey] = asset;
            }
            return asset;
        }

        private static Object LoadFrom(List<string> files, string path, Type type)
        {
            string baseName = Path.GetFileName(path);
            string prefab = files.Find(IsPrefab);
            string text = files.Find(IsText);
            bool wantsObject = type == typeof(Object);
            if (prefab != null && (wantsObject || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface))
            {
                if (!s_Prefabs.TryGetValue(prefab, out GameObject template) || !template)
                {
                    template = LoadPrefab(prefab);
                    s_Prefabs[prefab] = template;
                }
                if (template == null || wantsObject || type == typeof(GameObject))
                {
                    return template;
                }
                return template.GetComponent(type);
            }
            if (text != null && (wantsObject || type == typeof(TextAsset)))
            {
                return new TextAsset(File.ReadAllBytes(text), baseName);
            }
            if (type == typeof(TextAsset) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            // When a type is given, a placeholder of that type is made whatever kind of file sits
            // at the path. Unity gives null when the asset there is not of that type.
            Type artType = type;
            if (wantsObject)
            {
                artType = null;
                foreach (string f in files)
                {
                    artType = ArtType(f);
                    if (artType != null)
                    {
                        break;
                    }
                }
                if (artType == null)
                {
                    return null;
                }
            }
            if (artType == typeof(GameObject))
            {
                EngineLoop.s_CreatingAssets++;
                try
                {
                    // This gives an empty GameObject named after the model file. Unity gives the
                    // model's imported hierarchy with its meshes.
                    return new GameObject(baseName);
                }
                finally
                {
                    EngineLoop.s_CreatingAssets--;
                }
            }
            if (artType.IsAbstract || !typeof(Object).IsAssignableFrom(artType))
            {
                return null;
            }
            // The placeholder is blank: only its name is set. Unity would load the file's image,
            // sound or other data into the asset.
            Object placeholder = (Object)Activator.CreateInstance(artType, true);
            placeholder.name = baseName;
            return placeholder;
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            request.Begin(() => request.m_Asset = Load(path, type));
            return request;
        }

        private static GameObject LoadPrefab(string file)
        {
            EngineLoop.s_CreatingAssets++;
            List<Action<GameObject>> outerReferences = s_References;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                {
                    s_References = new List<Action<GameObject>>();
                    GameObject root = PrefabNode(doc.RootElement, null, Path.GetFileNameWithoutExtension(file));
                    s_References.ForEach(resolve => resolve(root));
                    return root;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Prefab " + file + " could not be read: " + e);
                return null;
            }
            finally
            {
                s_References = outerReferences;
                EngineLoop.s_CreatingAssets--;
            }
        }

        private static GameObject PrefabNode(JsonElement node, Transform parent, string defaultName)
        {
            string name = node.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName;
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.m_Transform.m_Parent = parent;
                parent.m_Children.Add(go.m_Transform);
            }
            if (node.TryGetProperty("active", out JsonElement active))
            {
                go.m_ActiveSelf = active.GetBoolean();
            }
            if (node.TryGetProperty("tag", out JsonElement tag))
            {
                go.tag = tag.GetString();
            }
            if (node.TryGetProperty("layer", out JsonElement layer))
            {
                go.layer = layer.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(layer.GetString()) : layer.GetInt32();
            }
            if (node.TryGetProperty("position", out JsonElement pos))
            {
                go.m_Transform.localPosition = (Vector3)ConvertValue(pos, typeof(Vector3));
            }
            if (node.TryGetProperty("rotation", out JsonElement rot))
            {
                go.m_Transform.localEulerAngles = (Vector3)ConvertValue(rot, typeof(Vector3));
            }
            if (node.TryGetProperty("scale", out JsonElement scale))
            {
                go.m_Transform.localScale = (Vector3)ConvertValue(scale, typeof(Vector3));
            }
            if (node.TryGetProperty("components", out JsonElement components))
            {
                List<Component> listed = new List<Component>();
                foreach (JsonElement entry in components.EnumerateArray())
                {
                    string typeName = entry.GetProperty("type").GetString();
                    Type type = FindComponentType(typeName);
                    if (type == null)
                    {
                        Debug.LogWarning("Prefab " + name + ": no component class named " + typeName);
                        continue;
                    }
                    Component c = type == typeof(Transform) ? go.m_Transform : go.GetComponent(type);
                    if (c == null || (listed.Contains(c) && c != go.m_Transform))
                    {
                        c = go.AddComponent(type);
                    }
                    listed.Add(c);
                    if (c != null && entry.TryGetProperty("fields", out JsonElement fields))
                    {
                        SetMembers(c, fields);
                    }
                    if (c is Behaviour b && entry.TryGetProperty("enabled", out JsonElement enabled))
                    {
                        b.m_Enabled = enabled.GetBoolean();
                    }
                }
            }
            if (node.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    PrefabNode(child, go.m_Transform, "GameObject");
                }
            }
            return go;
        }

        private static readonly Dictionary<string, Type> s_ComponentTypes = new Dictionary<string, Type>();

        private static Type FindComponentType(string typeName)
        {
            if (s_ComponentTypes.TryGetValue(typeName, out Type cached))
            {
                return cached;
            }
            Type found = null;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type t in types)
                {
                    if ((t.FullName == typeName || t.Name == typeName) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        found = t;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            if (found != null)
            {
                s_ComponentTypes[typeName] = found;
            }
            return found;
        }

        // A field of object type (or array of them) names objects of the same prefab by "@path" from its root ("@" is the root).
        private static List<Action<GameObject>> s_References;

        private static bool IsReference(JsonElement value, Type type)
        {
            Type element = type.IsArray ? type.GetElementType() : type;
            JsonElement first = value;
            if (value.ValueKind == JsonValueKind.Array)
            {
                if (!type.IsArray || value.GetArrayLength() == 0)
                {
                    return false;
                }
                first = value[0];
            }
            return typeof(Object).IsAssignableFrom(element) && first.ValueKind == JsonValueKind.String && first.GetString().StartsWith("@");
        }

        private static object ResolveReference(GameObject root, JsonElement value, Type type)
        {
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), value.GetArrayLength());
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(ResolveReference(root, value[i], type.GetElementType()), i);
                }
                return array;
            }
            string path = value.GetString().Substring(1);
            Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
            if (t == null)
            {
                Debug.LogWarning("Prefab " + root.name + ": no object at " + value.GetString());
                return null;
            }
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return t.gameObject;
            }
            return type == typeof(Transform) ? t : t.GetComponent(type);
        }

        private static void SetMembers(object target, JsonElement fields)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type type = target.GetType();
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo f = null;
                for (Type t = type; t != null && f == null; t = t.BaseType)
                {
                    f = t.GetField(p.Name, flags | BindingFlags.DeclaredOnly);
                }
                try
                {
                    if (f != null && s_References != null && IsReference(p.Value, f.FieldType))
                    {
                        FieldInfo field = f;
                        JsonElement refs = p.Value.Clone();
                        s_References.Add(root => field.SetValue(target, ResolveReference(root, refs, field.FieldType)));
                        continue;
                    }
                    if (f != null)
                    {
                        f.SetValue(target, ConvertValue(p.Value, f.FieldType));
                        continue;
                    }
                    PropertyInfo prop = type.GetProperty(p.Name, flags);
                    if (prop != null && prop.CanWrite)
                    {
                        prop.SetValue(target, ConvertValue(p.Value, prop.PropertyType));
                        continue;
                    }
                    Debug.LogWarning("Prefab field " + type.Name + "." + p.Name + " not found");
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Prefab field " + type.Name + "." + p.Name + " could not be set: " + e.Message);
                }
            }
        }

        private static object ConvertValue(JsonElement value, Type type)
        {
            if (value.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            }
            if (value.ValueKind == JsonValueKind.String && typeof(Object).IsAssignableFrom(type))
            {
                return Load(value.GetString(), type);
            }
            if (type == typeof(bool))
            {
                return value.GetBoolean();
            }
            if (type.IsEnum)
            {
                return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString(), true) : Enum.ToObject(type, value.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            if (value.ValueKind == JsonValueKind.Array && (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Color) || type == typeof(Rect)))
            {
                float[] v = new float[4];
                int i = 0;
                foreach (JsonElement e in value.EnumerateArray())
                {
                    if (i < 4)
                    {
                        v[i++] = e.GetSingle();
                    }
                }
                if (type == typeof(Vector2))
                {
                    return new Vector2(v[0], v[1]);
                }
                if (type == typeof(Vector3))
                {
                    return new Vector3(v[0], v[1], v[2]);
                }
                if (type == typeof(Vector4))
                {
                    return new Vector4(v[0], v[1], v[2], v[3]);
                }
                if (type == typeof(Quaternion))
                {
                    return i == 3 ? Quaternion.Euler(v[0], v[1], v[2]) : new Quaternion(v[0], v[1], v[2], v[3]);
                }
                if (type == typeof(Color))
                {
                    return new Color(v[0], v[1], v[2], i == 3 ? 1f : v[3]);
                }
                return new Rect(v[0], v[1], v[2], v[3]);
            }
            if (type.IsArray && value.ValueKind == JsonValueKind.Array)
            {
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, value.GetArrayLength());
                int i = 0;
                foreach (JsonElement e in value.EnumerateArray())
                {
                    array.SetValue(ConvertValue(e, element), i++);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value.ValueKind == JsonValueKind.Array)
            {
                Type element = type.GetGenericArguments()[0];
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (JsonElement e in value.EnumerateArray())
                {
                    list.Add(ConvertValue(e, element));
                }
                return list;
            }
            if (value.ValueKind == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(type))
            {
                object instance = Serialization.NewInstance(type);
                SetMembers(instance, value);
                return instance;
            }
            if (value.ValueKind == JsonValueKind.Object && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
            {
                Object art = (Object)Activator.CreateInstance(type, true);
                SetMembers(art, value);
                return art;
            }
            throw new NotSupportedException("value " + value.GetRawText() + " for type " + type.Name);
        }
    }
}
