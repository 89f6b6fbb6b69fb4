/*
 * Copies the scene's GlobalFog settings into this renderer's material every frame so the shader's
 * own fog follows the image-effect fog. Start finds the first GlobalFog in the scene and switches
 * the shader's custom fog on.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class AquasCustomFog : MonoBehaviour {

	void Start ()
    {
        globalFog = FindObjectOfType<GlobalFog>();
        Renderer aquasRenderer = GetComponent<Renderer>();
        // Renderer.material returns a per-renderer copy, so these changes do not reach other
        // objects that share the original material.
        aquasMaterial = aquasRenderer.material;
        aquasMaterial.SetFloat("_EnableCustomFog", 1);
	}

    GlobalFog globalFog = null;
    Material aquasMaterial = null;

	void Update ()
    {
        // If no GlobalFog existed when Start ran, the values are never updated.
        if(globalFog != null && aquasMaterial != null)
        {
            // A startDistance of 10 becomes a fog distance of 25; a globalDensity of 0.5 becomes a
            // fade of 1.5.
            aquasMaterial.SetFloat("_FogDistance", globalFog.startDistance * 2.5f);
            aquasMaterial.SetFloat("_FogFade", globalFog.globalDensity + 1.0f);
            aquasMaterial.SetColor("_FogColor", globalFog.globalFogColor);
        }
	}
}
