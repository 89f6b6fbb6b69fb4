/*
 * Adds a blur and a half-strength motion blur to the main camera object on Start and destroys both
 * components on destroy; UpdateStrength maps the inherited strength to blur iterations.
 */
using FMODUnity;
using UnityEngine;
using CoreUtil;
using UnityStandardAssets.ImageEffects;

public class DrunkEffect : ScreenEffect
{
    BlurEffect effect;
    MotionBlur motionBlur;

    void Start()
    {
        Debug.Log("Firing");
        GameObject camObj = GameObject.Find("Main Camera");
        Debug.Log("Camera is " + camObj.name);
        effect = camObj.AddComponent<BlurEffect>() as BlurEffect;
        effect.blurShader = Shader.Find("Hidden/BlurAndFlares");
        effect.iterations = 1;
        effect.enabled = true;

        motionBlur = camObj.AddComponent<MotionBlur>() as MotionBlur;
        motionBlur.shader = Shader.Find("Hidden/MotionBlur");
        motionBlur.blurAmount = 0.5f;
        motionBlur.enabled = true;
    }

    private void UpdateStrength()
    {
        // Math.Round rounds halves to even, so a strength of 2.5 gives 2 iterations and 3.5 gives
        // 4.
        effect.iterations = (int)System.Math.Round(strength);
        effect.blurSpread = .5f;
    }

    void OnDestroy()
    {
        Debug.Log("Destroy");
        UnityEngine.Object.Destroy(effect);
        UnityEngine.Object.Destroy(motionBlur);
    }
}
