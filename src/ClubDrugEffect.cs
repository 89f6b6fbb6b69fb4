/*
 * Adds motion blur and, if the main camera object has no glow effect, a glow effect to it, then
 * cycles the glow's intensity and tint each frame and removes both components on destroy.
 */
using System;
using FMODUnity;
using UnityEngine;
using CoreUtil;
using UnityStandardAssets.ImageEffects;

public class ClubDrugEffect : ScreenEffect
{
    System.Random random = new System.Random();
    MotionBlur motionBlur;
    float counter = 0;
    /// <summary>
    /// A value of 10 gives a step of 0.1 radians per frame, so one full cycle takes about 63
    /// frames.
    /// </summary>
    float framesPerUpdate = 10;
    GlowEffect glowEffect;

    void Start()
    {
        GameObject camObj = GameObject.Find("Main Camera");

        motionBlur = camObj.AddComponent<MotionBlur>() as MotionBlur;
        motionBlur.shader = Shader.Find("Hidden/MotionBlur");
        motionBlur.blurAmount = 0.9f;
        motionBlur.enabled = true;

        // If a glow effect already exists, glowEffect stays null and Update skips the tint cycle.
        if (camObj.GetComponent<GlowEffect>() == null)
        {
            glowEffect = camObj.AddComponent<GlowEffect>();
            glowEffect.blurShader = Shader.Find("Hidden/BlurAndFlares");
            glowEffect.downsampleShader = Shader.Find("Hidden/Glow Downsample");
            glowEffect.compositeShader = Shader.Find("Hidden/GlowCompose");
        }
    }

    void Update()
    {
        counter += (1/ framesPerUpdate);
        if (glowEffect != null)
        {
            // Intensity and red share one value between 0.5 and 1.5; green follows the cosine, and
            // blue follows a sine shifted by a quarter pi.
            glowEffect.glowIntensity = glowEffect.glowTint.r = 1 + (float)Math.Sin(counter)/2;
            glowEffect.glowTint.g = 1 + (float)Math.Cos(counter) / 2;
            glowEffect.glowTint.b = 1 + (float)Math.Sin(counter + (Math.PI/4))/2;
        }
        
        if (counter > 6.28)
        {
            counter = 0;
        }
    }

    private void UpdateStrength()
    {
    }

    void OnDestroy()
    {
        UnityEngine.Object.Destroy(motionBlur);
        UnityEngine.Object.Destroy(glowEffect);
    }
}
