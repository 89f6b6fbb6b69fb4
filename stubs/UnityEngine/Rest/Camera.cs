// Stand-in for Unity's Camera: keeps its settings and does the real projection maths from its transform and the screen size; renders nothing.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [System.Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public class Camera : Behaviour
    {
        private float m_Aspect = -1f;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public bool useOcclusionCulling { get; set; } = true;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c != null && c.isActiveAndEnabled).ToArray();

        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            set => m_Aspect = value;
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        /// <summary>
        /// Ignores both arguments; in Unity the shader then replaces the one used by the camera's
        /// later renders.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        /// <summary>
        /// Draws nothing here, unlike Unity, which renders the camera's view into its target
        /// texture or the screen.
        /// </summary>
        public void Render() { }

        private float HalfHeight(float distance) => orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight(c.z);
            return new Vector3(0.5f + 0.5f * c.x / (hh * aspect), 0.5f + 0.5f * c.y / hh, c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z);
            Vector3 c = new Vector3((position.x - 0.5f) * 2f * hh * aspect, (position.y - 0.5f) * 2f * hh, position.z);
            return transform.position + transform.rotation * c;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }
    }
}
