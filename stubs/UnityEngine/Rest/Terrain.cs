// Stand-in for Unity's Terrain and TerrainData: heights, alphamaps and layers are plain data, heights are sampled with real interpolation; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture { get; set; }
    }

    public class TerrainData : Object
    {
        private float[,] heights = new float[33, 33];
        private float[,,] alphamaps = new float[16, 16, 0];

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
        public TerrainLayer[] terrainLayers { get; set; } = new TerrainLayer[0];

        public int heightmapResolution
        {
            get => heights.GetLength(0);
            // Any value is kept as given in this stub; Unity rounds the resolution to a power of
            // two plus one and clamps it.
            set => heights = new float[value, value];
        }

        public int alphamapWidth => alphamaps.GetLength(1);
        public int alphamapHeight => alphamaps.GetLength(0);
        public int alphamapLayers => alphamaps.GetLength(2);

        public float GetHeight(int x, int y)
        {
            int r = heightmapResolution - 1;
            return heights[Mathf.Clamp(y, 0, r), Mathf.Clamp(x, 0, r)] * size.y;
        }

        public float GetInterpolatedHeight(float x, float y)
        {
            int r = heightmapResolution - 1;
            float fx = Mathf.Clamp01(x) * r, fy = Mathf.Clamp01(y) * r;
            int x0 = Mathf.Clamp((int)fx, 0, Mathf.Max(0, r - 1)), y0 = Mathf.Clamp((int)fy, 0, Mathf.Max(0, r - 1));
            float tx = fx - x0, ty = fy - y0;
            float a = Mathf.Lerp(GetHeight(x0, y0), GetHeight(x0 + 1, y0), tx);
            float b = Mathf.Lerp(GetHeight(x0, y0 + 1), GetHeight(x0 + 1, y0 + 1), tx);
            return Mathf.Lerp(a, b, ty);
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            float[,,] result = new float[height, width, alphamapLayers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < alphamapLayers; l++)
                        result[j, i, l] = alphamaps[y + j, x + i, l];
            return result;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public bool drawTreesAndFoliage { get; set; } = true;

        public static Terrain[] activeTerrains => FindObjectsOfType<Terrain>().Where(t => t != null && t.isActiveAndEnabled).ToArray();

        public Vector3 GetPosition() => transform.position;

        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null)
                return 0f;
            Vector3 local = worldPosition - GetPosition(), size = terrainData.size;
            return terrainData.GetInterpolatedHeight(size.x != 0f ? local.x / size.x : 0f, size.z != 0f ? local.z / size.z : 0f);
        }
    }
}
