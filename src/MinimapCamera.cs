/*
 * Renders the minimap camera by hand at most once every 0.15 seconds, drawing everything with an
 * unlit replacement shader. Each pass turns off terrain trees and foliage and moves the renderers
 * of every non-structure world object to layer 24. It then renders, restores the saved layers and
 * turns the foliage back on. When the minimap is locked, the rotation is fixed before the render.
 * Otherwise it follows the CameraRotator's yaw after the render, so the new heading shows on the
 * next pass. Marker positions are refreshed after each pass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class MinimapCamera : MonoBehaviour
{
    public bool bSkipRenderCull;
    public List<Terrain> Terrains
    {
        get
        {
            return MapData.Instance.Terrains;
        }
    }

    private Camera cameraComp;
    private float terrainPixelError;
    private float terrainBaseMapDist;

    [SerializeField] private Shader unlitShader;

    private List<Renderer> renderers = new List<Renderer>();
    private List<int> rendererLayers = new List<int>();
    private int ignoreLayer = 24;

    void Awake()
    {
        // Replaces any shader assigned in the inspector with the one found by name.
        unlitShader = Shader.Find("Unlit/Texture");
        ignoreLayer = LayerMask.NameToLayer("MinimapIgnore");
    }

    void Start()
    {
        cameraComp = GetComponent<Camera>();
        // An empty replacement tag makes every object draw with the unlit shader.
        cameraComp.SetReplacementShader(unlitShader, "");
        cameraComp.useOcclusionCulling = false;
    }

    void LateUpdate()
    {
        
    }

    private const float redrawTime = 0.15f; // 0.15 is good but not great on performance
    private float timeTillRedraw = 0f;
    void Update()
    {
        if (timeTillRedraw > 0f)
        {
            timeTillRedraw -= Time.deltaTime;
        }
        else
        {
            // These returns come before the timer is reset, so a missing camera or terrain list is
            // tried again on the next frame.
            if (cameraComp == null)
                return; // Can potentially get called before Start?

            if (Terrains is null)
                return;

            // At 60 fps the 0.15 s countdown spans about nine frames, so a pass runs roughly every
            // tenth frame.
            timeTillRedraw = redrawTime;

            foreach (var terrain in Terrains)
            {
                if (terrain == null)
                    continue;

                terrain.drawTreesAndFoliage = false;
            }

            renderers.Clear();
            rendererLayers.Clear();

            if (!bSkipRenderCull)
            {
                // Set all items to ignore rendering on the minimap camera, we will enable after render
                if (ClientObjectManager.Instance == null)
                    return;

                foreach (DynamicObject obj in ClientObjectManager.Instance.AllWorldObjects.Where(item => item.ClientObjComp.Category != ClientObject.ObjectCategory.Structures))
                {
                    if (obj == null)
                        continue;

                    var rendererComps = obj.GetRenderCompCache();
                    if (rendererComps != null)
                    {
                        foreach (var rendererComp in rendererComps)
                        {
                            if (rendererComp == null || rendererComp.gameObject.Equals(null))
                                continue;

                            // Each original layer is stored at the same index as its renderer, so
                            // the loop after Render can restore it.
                            rendererLayers.Add(rendererComp.gameObject.layer);
                            renderers.Add(rendererComp);

                            rendererComp.gameObject.layer = 24;
                        }
                    }
                }
            }

            if (Minimap.Instance != null && Minimap.Instance.RotationLocked)
            {
                transform.rotation = Quaternion.Euler(90f, -45f, 0f);
            }

            cameraComp.Render();

            if (!bSkipRenderCull)
            {
                // Re-enable renderers
                for (int i = 0; i < renderers.Count; i++)
                {
                    renderers[i].gameObject.layer = rendererLayers[i];
                }
            }

            if (Minimap.Instance != null && !Minimap.Instance.RotationLocked)
            {
                transform.rotation = Quaternion.Euler(90f, InputController.Instance.CameraRotator.transform.rotation.eulerAngles.y, 0f);
            }

            foreach (var terrain in Terrains)
            {
                if (terrain == null)
                    continue;

                terrain.drawTreesAndFoliage = true;
            }

            if (Minimap.Instance != null)
            {
                Minimap.Instance.UpdateMarkerPositions();
            }
        }
    }
}
