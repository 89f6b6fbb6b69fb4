using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using CoreUtil.ShardEngineMath;
using UnityEngine;

// Helpers shared by the client scripts: coordinates between the server and the scene, layers,
// surface queries, hierarchy search, colours, effect arguments and timer tokens.
public static class UnityUtil
{
    #region Layers

    public static readonly int DefaultLayer = 0;
    public static readonly int TransparentFXLayer = 1;
    public static readonly int SurfaceLayer = 9;
    public static readonly int RoofLayer = 10;
    public static readonly int MobilesLayer = 11;
    public static readonly int NoPickLayer = 12;
    public static readonly int CarriedObjectLayer = 13;
    public static readonly int WorldParticlesLayer = 14;
    public static readonly int MinimapBuildingsLayer = 15;
    public static readonly int InteriorLitLayer = 16;
    public static readonly int PickerColliderLayer = 17;
    public static readonly int PickerCollider2Layer = 18;

    #endregion

    public enum SurfaceType
    {
        All,
        StaticAndDynamic
    }

    public enum SurfaceHitType
    {
        None,
        Object,
        Terrain
    }

    private const float c_RayStartHeight = 1000f;
    private const float c_StepHeight = 1.5f;
    private const float c_MaxSurfaceRayDistance = 2000f;

    private static Shader hueShader;
    private static Texture hueTable;

    public static Shader HueShader
    {
        get
        {
            if (hueShader == null)
            {
                hueShader = Shader.Find("Custom/Diffuse-Hue");
            }
            return hueShader;
        }
    }

    public static Texture HueTable
    {
        get
        {
            if (hueTable == null)
            {
                hueTable = Resources.Load<Texture>("HueTable");
            }
            return hueTable;
        }
    }

    // Scene position of the server's origin on the current map.
    public static Vector3 OriginOffset
    {
        get { return MapData.Instance != null ? MapData.Instance.OriginOffset : Vector3.zero; }
    }

    #region Coordinates

    // With _snapToSurface the height comes from the static surface under the point.
    public static Vector3 ConvertToClientPos(Vec3 _serverPos, bool _snapToSurface = false)
    {
        Vector3 offset = OriginOffset;
        Vector3 clientPos = new Vector3(_serverPos.X + offset.x, _serverPos.Y + offset.y, _serverPos.Z + offset.z);
        if (_snapToSurface)
        {
            clientPos.y = GetStaticSurfaceY(clientPos);
        }
        return clientPos;
    }

    public static Vector3 ConvertToClientPos(Vec2 _serverPos, bool _snapToSurface = false)
    {
        return ConvertToClientPos(new Vec3(_serverPos.X, 0f, _serverPos.Y), _snapToSurface);
    }

    // A server position as a 2D map position (x, z), the same space as ConvertToServerPos2.
    public static Vector2 ConvertToClientPos2(Vec3 _serverPos)
    {
        return new Vector2(_serverPos.X, _serverPos.Z);
    }

    public static Vec3 ConvertToServerPos(Vector3 _clientPos, bool _snapToSurface = false)
    {
        Vector3 offset = OriginOffset;
        float y = _snapToSurface ? GetStaticSurfaceY(_clientPos) : _clientPos.y;
        return new Vec3(_clientPos.x - offset.x, y - offset.y, _clientPos.z - offset.z);
    }

    public static Vec2 ConvertToServerPos2(Vector3 _clientPos)
    {
        Vector3 offset = OriginOffset;
        return new Vec2(_clientPos.x - offset.x, _clientPos.z - offset.z);
    }

    public static Vector2 CreateFromVec2(Vec2 _vec)
    {
        return new Vector2(_vec.X, _vec.Y);
    }

    public static Vector3 CreateFromVec3(Vec3 _vec)
    {
        return new Vector3(_vec.X, _vec.Y, _vec.Z);
    }

    public static Vec3 CreateFromVector3(Vector3 _vec)
    {
        return new Vec3(_vec.x, _vec.y, _vec.z);
    }

    // The eight corners of a box in _trans's local space, as server positions.
    public static Vec3[] GetColliderWorldVertexPositions(Transform _trans, Bounds _localBounds)
    {
        Vector3 min = _localBounds.min;
        Vector3 max = _localBounds.max;
        Vec3[] corners = new Vec3[8];
        int index = 0;
        for (int x = 0; x < 2; x++)
        {
            for (int y = 0; y < 2; y++)
            {
                for (int z = 0; z < 2; z++)
                {
                    Vector3 local = new Vector3(x == 0 ? min.x : max.x, y == 0 ? min.y : max.y, z == 0 ? min.z : max.z);
                    corners[index++] = ConvertToServerPos(_trans.TransformPoint(local), false);
                }
            }
        }
        return corners;
    }

    #endregion

    #region Colours

    // Packed as 0xAARRGGBB. Picker ids use the low 24 bits, so their colour is unique in RGB.
    public static Color ConvertToColor(uint _packed)
    {
        return new Color(((_packed >> 16) & 0xFF) / 255f,
                         ((_packed >> 8) & 0xFF) / 255f,
                         (_packed & 0xFF) / 255f,
                         ((_packed >> 24) & 0xFF) / 255f);
    }

    public static uint GetIdFromColor(Color _color)
    {
        uint r = (uint)Mathf.Clamp(Mathf.RoundToInt(_color.r * 255f), 0, 255);
        uint g = (uint)Mathf.Clamp(Mathf.RoundToInt(_color.g * 255f), 0, 255);
        uint b = (uint)Mathf.Clamp(Mathf.RoundToInt(_color.b * 255f), 0, 255);
        return (r << 16) | (g << 8) | b;
    }

    #endregion

    #region Surfaces

    private static int TerrainLayerMask
    {
        get
        {
            int terrainLayer = LayerMask.NameToLayer("Terrain");
            return terrainLayer >= 0 ? 1 << terrainLayer : 0;
        }
    }

    // Terrain and walkable surfaces (map floors and the surface parts of dynamic objects).
    private static int StaticAndDynamicMask
    {
        get { return TerrainLayerMask | (1 << SurfaceLayer); }
    }

    // Picker bounds and the bounds kept only as data (no-pick layer) are not surfaces.
    private static int GetSurfaceMask(SurfaceType _type)
    {
        if (_type == SurfaceType.All)
        {
            return Physics.DefaultRaycastLayers & ~(1 << NoPickLayer) & ~(1 << CarriedObjectLayer) & ~(1 << WorldParticlesLayer)
                & ~(1 << PickerColliderLayer) & ~(1 << PickerCollider2Layer);
        }
        return StaticAndDynamicMask;
    }

    public static SurfaceHitType GetSurfaceHit(Ray _ray, out RaycastHit _hit, SurfaceType _type)
    {
        if (!Physics.Raycast(_ray, out _hit, c_MaxSurfaceRayDistance, GetSurfaceMask(_type)))
        {
            return SurfaceHitType.None;
        }
        return _hit.collider is TerrainCollider ? SurfaceHitType.Terrain : SurfaceHitType.Object;
    }

    // The ground under a position; the hit's transform is null when there is none.
    public static RaycastHit GetRayCastHitFromPos(Vector3 _pos)
    {
        RaycastHit hit;
        Vector3 origin = new Vector3(_pos.x, _pos.y + c_RayStartHeight, _pos.z);
        Physics.Raycast(origin, Vector3.down, out hit, c_RayStartHeight * 2f, GetSurfaceMask(SurfaceType.StaticAndDynamic));
        return hit;
    }

    // Whether something on _layer lies above the position (a roof), found by a ray cast down
    // from high above onto it.
    public static bool RaycastDown(Vector3 _pos, int _layer, out RaycastHit _hit)
    {
        Vector3 origin = new Vector3(_pos.x, _pos.y + c_RayStartHeight, _pos.z);
        return Physics.Raycast(origin, Vector3.down, out _hit, c_RayStartHeight, 1 << _layer);
    }

    // Terrain height under the position, or its own height where there is no terrain.
    public static float GetStaticSurfaceY(Vector3 _pos)
    {
        foreach (Terrain terrain in GetTerrains())
        {
            if (terrain == null || terrain.terrainData == null)
            {
                continue;
            }

            Vector3 corner = terrain.GetPosition();
            Vector3 size = terrain.terrainData.size;
            if (_pos.x >= corner.x && _pos.x <= corner.x + size.x && _pos.z >= corner.z && _pos.z <= corner.z + size.z)
            {
                return terrain.SampleHeight(_pos) + corner.y;
            }
        }
        return _pos.y;
    }

    // The highest walkable surface (terrain or an object's surface) no more than a step above the
    // position, so mobiles climb stairs but stay under bridges.
    public static float GetDynamicSurfaceY(Vector3 _pos)
    {
        RaycastHit hit;
        Vector3 origin = new Vector3(_pos.x, _pos.y + c_StepHeight, _pos.z);
        if (Physics.Raycast(origin, Vector3.down, out hit, c_MaxSurfaceRayDistance, StaticAndDynamicMask))
        {
            return hit.point.y;
        }
        return GetStaticSurfaceY(_pos);
    }

    // The terrain layer with the most weight under the position, and its texture's name.
    public static void GetTerrainTextureAtLocation(Vector3 _pos, out int _index, out float _strength, out string _name)
    {
        _index = -1;
        _strength = 0f;
        _name = null;

        foreach (Terrain terrain in GetTerrains())
        {
            TerrainData data = terrain != null ? terrain.terrainData : null;
            if (data == null || data.alphamapLayers == 0)
            {
                continue;
            }

            Vector3 local = _pos - terrain.GetPosition();
            if (local.x < 0f || local.z < 0f || local.x > data.size.x || local.z > data.size.z)
            {
                continue;
            }

            int mapX = Mathf.Clamp((int)(local.x / data.size.x * data.alphamapWidth), 0, data.alphamapWidth - 1);
            int mapZ = Mathf.Clamp((int)(local.z / data.size.z * data.alphamapHeight), 0, data.alphamapHeight - 1);
            float[,,] weights = data.GetAlphamaps(mapX, mapZ, 1, 1);
            for (int layer = 0; layer < data.alphamapLayers; layer++)
            {
                if (_index < 0 || weights[0, 0, layer] > _strength)
                {
                    _index = layer;
                    _strength = weights[0, 0, layer];
                }
            }

            TerrainLayer terrainLayer = _index < data.terrainLayers.Length ? data.terrainLayers[_index] : null;
            if (terrainLayer != null && terrainLayer.diffuseTexture != null)
            {
                _name = terrainLayer.diffuseTexture.name;
            }
            return;
        }
    }

    private static IEnumerable<Terrain> GetTerrains()
    {
        if (MapData.Instance != null && MapData.Instance.Terrains.Count > 0)
        {
            return MapData.Instance.Terrains;
        }
        return Terrain.activeTerrains;
    }

    #endregion

    #region Hierarchy

    public static Transform SearchHierarchyForTransform(Transform _root, string _name)
    {
        if (_root == null)
        {
            return null;
        }
        if (_root.name == _name)
        {
            return _root;
        }
        foreach (Transform child in _root)
        {
            Transform found = SearchHierarchyForTransform(child, _name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static IEnumerable<Transform> SearchHierarchyForTransforms(Transform _root, string _name)
    {
        List<Transform> found = new List<Transform>();
        CollectTransforms(_root, _name, found);
        return found;
    }

    private static void CollectTransforms(Transform _root, string _name, List<Transform> _found)
    {
        if (_root == null)
        {
            return;
        }
        if (_root.name == _name)
        {
            _found.Add(_root);
        }
        foreach (Transform child in _root)
        {
            CollectTransforms(child, _name, _found);
        }
    }

    // Sets the layer on the object and every descendant that passes the filter (all when null).
    public static void SetLayerRecursively(GameObject _obj, int _layer, Func<GameObject, bool> _filter)
    {
        if (_obj == null)
        {
            return;
        }
        if (_filter == null || _filter(_obj))
        {
            _obj.layer = _layer;
        }
        foreach (Transform child in _obj.transform)
        {
            SetLayerRecursively(child.gameObject, _layer, _filter);
        }
    }

    // Moves the rendered parts only; parts kept off pickers, fades and the minimap stay put.
    public static void SetRendererLayerRecursively(GameObject _obj, int _layer)
    {
        SetLayerRecursively(_obj, _layer, item => item.GetComponent<Renderer>() != null
            && item.layer != NoPickLayer
            && item.layer != TransparentFXLayer
            && item.layer != MinimapBuildingsLayer);
    }

    #endregion

    #region Text

    // Effect arguments are "Key=Value" pairs separated by spaces or commas. Null when the key is
    // absent.
    public static string ExtractEffectArg(string _effectArgs, string _key)
    {
        if (string.IsNullOrEmpty(_effectArgs) || string.IsNullOrEmpty(_key))
        {
            return null;
        }

        foreach (string pair in _effectArgs.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int split = pair.IndexOf('=');
            if (split > 0 && pair.Substring(0, split) == _key)
            {
                return pair.Substring(split + 1);
            }
        }
        return null;
    }

    // Timer tokens: [TIMER:seconds] counts down as "1h 2m 3s"; [SHORTTIMER:seconds] drops the
    // hours under an hour and the minutes under a minute.
    private static readonly Regex timerToken = new Regex(@"\[(TIMER|SHORTTIMER):([0-9]+(?:\.[0-9]+)?)\]");

    public static bool TryParseTimer(string _text, out string _prefix, out string _postfix, out TimeSpan _duration, out bool _shorten)
    {
        _prefix = _text;
        _postfix = "";
        _duration = TimeSpan.Zero;
        _shorten = false;

        Match match = _text != null ? timerToken.Match(_text) : Match.Empty;
        if (!match.Success)
        {
            return false;
        }

        _prefix = _text.Substring(0, match.Index);
        _postfix = _text.Substring(match.Index + match.Length);
        _duration = TimeSpan.FromSeconds(double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
        _shorten = match.Groups[1].Value == "SHORTTIMER";
        return true;
    }

    public static string TryTokenizeTimer(string _text, TimeSpan _elapsed)
    {
        if (string.IsNullOrEmpty(_text))
        {
            return _text;
        }

        return timerToken.Replace(_text, match =>
        {
            double seconds = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) - _elapsed.TotalSeconds;
            return FormatTimer(TimeSpan.FromSeconds(Math.Max(0.0, seconds)), match.Groups[1].Value == "SHORTTIMER");
        });
    }

    private static string FormatTimer(TimeSpan _time, bool _shorten)
    {
        if (_shorten && _time.TotalSeconds < 60)
        {
            return _time.ToString(@"s's'");
        }
        if (_shorten && _time.TotalMinutes < 60)
        {
            return _time.ToString(@"m'm 's's'");
        }
        return Mathf.FloorToInt((float)_time.TotalHours) + "h " + _time.ToString(@"m'm 's's'");
    }

    #endregion
}
