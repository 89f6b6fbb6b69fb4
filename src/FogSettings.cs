/*
 * Holds one serializable set of global fog values, which LoadFromComponent copies from a GlobalFog
 * image effect; that copy leaves UseForwardRendering untouched.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[Serializable]
public class FogSettings
{
    public float StartDistance = 40f;

    public float GlobalDensity = 0.4f;

    public float HeightScale = 50f;

    public float Height = -60f;

    public Color FogColor = new Color(0f, 0.45f, 0.59f, 1f);

    public bool UseForwardRendering = false;

    public void LoadFromComponent(GlobalFog fogComp)
    {
        StartDistance = fogComp.startDistance;
        GlobalDensity = fogComp.globalDensity;
        HeightScale = fogComp.heightScale;
        Height = fogComp.height;
        FogColor = fogComp.globalFogColor;
    }
}
