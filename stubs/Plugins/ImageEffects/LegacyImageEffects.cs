// Stand-in for the older Unity "Pro" image effects, global namespace as the files use them (GlowEffect, NoiseEffect, VortexEffect, BlurEffect): keep their settings; render nothing.
using UnityEngine;

public class GlowEffect : MonoBehaviour
{
    public float glowIntensity = 1.5f;
    public Color glowTint = new Color(1f, 1f, 1f, 0f);
    public Shader compositeShader;
    public Shader blurShader;
    public Shader downsampleShader;
}

public class NoiseEffect : MonoBehaviour
{
    public float grainIntensityMin = 0.1f;
    public float grainIntensityMax = 0.2f;
    public Texture grainTexture;
    public Texture scratchTexture;
    public Shader shaderRGB;
    public Shader shaderYUV;
}

public class VortexEffect : MonoBehaviour
{
    public Shader shader;
    public Vector2 radius = new Vector2(0.4f, 0.4f);
    public float angle = 50f;
}

public class BlurEffect : MonoBehaviour
{
    public int iterations = 3;
    public float blurSpread = 0.6f;
    public Shader blurShader;
}
