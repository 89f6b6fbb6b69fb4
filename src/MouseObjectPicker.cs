/*
 * Picks objects under the mouse by color ID. Each pickable object's materials get a per-slot
 * _PickerColor, and a dedicated camera renders the scene with a solid-color replacement shader
 * into an offscreen texture. DoMousePick reads back one pixel and maps its color to an id. The ids
 * point to weak references, so registering an object does not keep it alive. CreatePickerTexture
 * must run for the camera to have a target, and because OnPreRender reassigns the target every
 * frame, a texture created after Start is still used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MouseObjectPicker : MonoBehaviour
{
    public Vector2 PickerTextureSize;

    public static void SetObjectPickerColor(GameObject _object, Color _pickerColor)
    {
        if (_object != null)
        {
            ClientObject funcComp = null;
            if (_object.TryGetComponent(out funcComp) && funcComp.PreventHueChange)
                return;

            var renderers = _object.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                // sharedMaterials is read only to count the slots and skip empty ones. Colors are
                // set through property blocks, so no material instance is created. Each slot's
                // existing block is read first, so its other properties are kept.
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0, materialCount = materials.Length; i < materialCount; i++)
                {
                    if (materials[i] != null)
                    {
                        MaterialPropertyBlock block = new MaterialPropertyBlock();
                        renderer.GetPropertyBlock(block, i);
                        block.SetColor("_PickerColor", _pickerColor);
                        renderer.SetPropertyBlock(block, i);
                    }
                }
            }
        }
    }

    public static void ClearPickable(GameObject _gameObj)
    {
        SetObjectPickerColor(_gameObj, Color.black);
    }

    private int _colorID;

    protected uint nextPickableId = 1;

    protected Dictionary<uint, WeakReference> pickableObjects = new Dictionary<uint, WeakReference>();

    private Texture2D readTexture;

    protected RenderTexture pickerTexture;

    protected Camera pickerCamera;

    protected virtual void Start()
    {
        pickerCamera = GetComponent<Camera>();
        pickerCamera.SetReplacementShader(Shader.Find("Custom/SolidColor"), "");
        pickerCamera.targetTexture = pickerTexture;
        // The aspect follows the texture size; for example, 512 by 256 gives 2.
        pickerCamera.aspect = PickerTextureSize.x / PickerTextureSize.y;

        readTexture = new Texture2D(1, 1);
    }

    protected virtual void OnPreRender()
    {
        // Fog is switched off for the picker render, and OnPostRender sets it back to true
        // whatever it was before.
        RenderSettings.fog = false;
        pickerCamera.targetTexture = pickerTexture;
    }

    public virtual void CreatePickerTexture()
    {
        ColorSpace activeColorSpace = QualitySettings.activeColorSpace;
        pickerTexture = new RenderTexture((int)(PickerTextureSize.x), (int)(PickerTextureSize.y), 16, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        pickerTexture.useMipMap = false;
        if (pickerCamera != null)
        {
            pickerCamera.targetTexture = pickerTexture;
            pickerCamera.aspect = PickerTextureSize.x / PickerTextureSize.y;
        }
    }

    public virtual void AddPickableGameObject(DynamicObject _object)
    {
        // Assigning through the indexer replaces any entry that already has the same PickerId.
        pickableObjects[_object.PickerId] = new WeakReference(_object);
    }

    public virtual void RemovePickableObject(DynamicObject _object)
    {
        if (pickableObjects.ContainsKey(_object.PickerId))
        {
            pickableObjects.Remove(_object.PickerId);
        }
    }

    protected virtual void OnPostRender()
    {
        RenderSettings.fog = true;
    }

    protected virtual void OnDestroy()
    {
        // The textures are not freed with the object, so each closed portrait scene would keep its own.
        if (pickerTexture != null)
        {
            Destroy(pickerTexture);
        }
        if (readTexture != null)
        {
            Destroy(readTexture);
        }
    }

    public DynamicObject DoMousePick(Vector2 pickPosition)
    {
        if (pickerCamera != null)
        {
            RenderTexture activeRT = RenderTexture.active;
            RenderTexture.active = pickerCamera.targetTexture;
            // pickPosition is in pixels of the picker texture, counted from the bottom-left as
            // ReadPixels does; the previously active render texture is restored afterwards.
            readTexture.ReadPixels(new Rect(pickPosition.x, pickPosition.y, 1f, 1f), 0, 0, false);
            readTexture.Apply();
            RenderTexture.active = activeRT;

            Color readPixelColor = readTexture.GetPixel(0, 0);

            // Black is skipped because ClearPickable sets objects to black. An id that was never
            // registered, or whose object has been collected, returns null.
            if (readPixelColor != Color.black)
            {
                uint pickId = UnityUtil.GetIdFromColor(readPixelColor);

                if (pickableObjects.TryGetValue(pickId, out WeakReference res) && res.IsAlive)
                {
                    return (DynamicObject)(res.Target);
                }
            }
        }
        return null;
    }
}
