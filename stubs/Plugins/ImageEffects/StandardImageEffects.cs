// Stand-in for Unity Standard Assets' image effects the files use (GlobalFog with its older field names, MotionBlur, ScreenOverlay): keep their settings; render nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class GlobalFog : MonoBehaviour
    {
        public enum FogMode
        {
            AbsoluteYAndDistance,
            AbsoluteY,
            Distance,
            RelativeYAndDistance,
        }

        public FogMode fogMode = FogMode.AbsoluteYAndDistance;
        public float startDistance = 200f;
        public float globalDensity = 1f;
        public float heightScale = 100f;
        public float height = 0f;
        public Color globalFogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    public class MotionBlur : MonoBehaviour
    {
        public Shader shader;
        public float blurAmount = 0.8f;
    }

    public class ScreenOverlay : MonoBehaviour
    {
        public enum OverlayBlendMode
        {
            Additive,
            ScreenBlend,
            Multiply,
            Overlay,
            AlphaBlend,
        }

        public OverlayBlendMode blendMode = OverlayBlendMode.Overlay;
        public float intensity = 1f;
        public Texture2D texture;
        public Shader overlayShader;
    }
}
