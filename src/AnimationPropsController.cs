/*
 * Spawns prop objects chosen by name from a prefab list, attaches them to the character through
 * ManualBoneMap, and removes them once the animation that was playing when they were added has
 * stopped. It also plays effects at offset positions with optional FMOD sounds, switches built-in
 * equipment effects and trails under this hierarchy on and off, and shows or hides named
 * transforms. AddProp records the current animation in propsAnim. Update polls mobileComp each
 * frame and calls ClearProps, which unequips and destroys every tracked prop. The component
 * expects an Animator on itself and a MobileInstance on its parent.
 */
using ShardsMessages;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Entry that PlayEffect finds by matching EffectName; Offset is in this object's local space, and
/// a null or empty EffectSound means no sound is played.
/// </summary>
[System.Serializable]
public class PropsEffectOffsets
{
    public string EffectName;
    public Vector3 Offset;
    public string EffectSound;
}

public class AnimationPropsController : MonoBehaviour 
{
    public GameObject[]  propsObjectPrefab;
    private MobileInstance mobileComp;
    private Animator mecanimComp;
    /// <summary>
    /// Animation id taken from mobileComp when the latest prop was added; once mobileComp stops
    /// reporting it as playing, Update clears every prop.
    /// </summary>
    private int propsAnim;
    public PropsEffectOffsets[] propsEffectOffsets;

    void Start()
    {
        // Both lookups are done once, so the parent must already carry MobileInstance when Start
        // runs; otherwise Update throws as soon as a prop exists.
        mobileComp = transform.parent.GetComponent<MobileInstance>();
        mecanimComp = transform.GetComponent<Animator>();
    }

	// Update is called once per frame
	void Update () 
    {
        // The check runs only while props exist, so a leftover propsAnim with an empty list does
        // nothing.
        if(activeProps.Count > 0 && !mobileComp.IsPlayingAnimation(propsAnim))
        {
            ClearProps();
        }
	}

    /// <summary>
    /// Spawned props, matched by GameObject name, which AddProp sets to the requested prop name, so
    /// the list holds at most one prop per name.
    /// </summary>
    List<GameObject> activeProps = new List<GameObject>();

    void AddProp(string _propsObject)
    {
        // A repeat request for a prop already present returns early without refreshing propsAnim.
        if(activeProps.Any(item => item.name == _propsObject))
        {
            return;
        }

        GameObject objPrefab = propsObjectPrefab.FirstOrDefault(item => item.name == _propsObject);

        if(objPrefab == null)
        {
            Debug.Log("AnimationPropsController::AddProp can't find prop " + _propsObject);
            return;
        }

        GameObject prop = Instantiate(objPrefab, Vector3.zero, new Quaternion());
        // Instantiate appends "(Clone)" to the name; renaming to the requested name lets the name
        // lookups in AddProp and RemoveProp find it.
        prop.name = _propsObject;
        // The prop becomes a sibling of this object under the same parent, not a child of it.
        prop.transform.parent = transform.parent;

        ManualBoneMap MBM = prop.GetComponent<ManualBoneMap>();
        // A prop without ManualBoneMap cannot be attached, so it is destroyed at once and never
        // tracked.
        if(MBM == null)
        {
            Debug.Log("AnimationPropsController::AddProp prop missing ManualBoneMap component " + _propsObject);
            Destroy(prop);
            return;
        }


        MBM.OnEquip(transform);

        HideEquipSlot hideEquipSlot = prop.GetComponent<HideEquipSlot>();
        if(hideEquipSlot != null)
        {
            hideEquipSlot.OnEquip(mobileComp);
        }

        activeProps.Add(prop);
        // When several props are added during different animations, only the animation current at
        // the last add decides when all of them are cleared.
        propsAnim = mobileComp.LastAnimation;
    }

    void RemoveProp(string _propsObject)
    {
        GameObject objToDestroy = activeProps.FirstOrDefault(item => item.name == _propsObject);

        if(objToDestroy != null)
        {
	        // GetComponent here is not null-checked; AddProp only tracks props that have
	        // ManualBoneMap.
	        objToDestroy.GetComponent<ManualBoneMap>().OnUnequip(transform);

	        HideEquipSlot hideEquipSlot = objToDestroy.GetComponent<HideEquipSlot>();
	        if(hideEquipSlot != null)
	        {
				hideEquipSlot.OnUnequip(mobileComp);
	        }

	        activeProps.Remove(objToDestroy);
	        Destroy(objToDestroy);
        }
        else
        {
            Debug.Log("AnimationPropsController::RemoveProp can't find prop " + _propsObject);
        }
    }

    public void ClearProps()
    {
        // Each prop is unequipped and destroyed inside the loop, and the list is emptied once
        // afterwards, because removing items during the foreach would throw.
        foreach(var p in activeProps)
        {
            p.GetComponent<ManualBoneMap>().OnUnequip(transform);

	        HideEquipSlot hideEquipSlot = p.GetComponent<HideEquipSlot>();
	        if(hideEquipSlot != null)
	        {
				hideEquipSlot.OnUnequip(mobileComp);
	        }

	        Destroy(p);
        }   
        activeProps.Clear();
    }

    public void PlayEffect(string _effectName)
    {
        // With no matching entry, the effect plays at this object's origin and no sound is played.
        var propsEffect = propsEffectOffsets.FirstOrDefault(item => item.EffectName == _effectName);

        var fxOffset = (propsEffect != null) ? propsEffect.Offset : Vector3.zero;
        // TransformPoint turns the local offset into a world position; an offset of (0,1,0) on an
        // unrotated, unscaled object at (5,0,5) gives (5,1,5).
        ClientObjectManager.Instance.PlayEffectAtLocation(_effectName, transform.TransformPoint(fxOffset), 0);

        FMOD.Studio.EventDescription outDesc;

        if(propsEffect != null && propsEffect.EffectSound != null && propsEffect.EffectSound != "")
        {
            // getEvent confirms that the event path exists before PlayOneShot; an unknown path is
            // logged and skipped.
            if(FMODUnity.RuntimeManager.StudioSystem.getEvent(propsEffect.EffectSound, out outDesc) == FMOD.RESULT.OK)
            {
                FMODUnity.RuntimeManager.PlayOneShot(propsEffect.EffectSound, mobileComp.transform.localPosition);
            }
            else
            {
                Debug.Log("AnimationPropsController: FMOD event " + propsEffect.EffectSound + " not found");
            }
        }
    }


    public void StartBuiltinEquipmentEffect(string _effectName)
    {
        // The search covers this object and its active descendants, so each effect object with the
        // requested name on any piece of equipment is started.
        BuiltinEquipmentEffects[] equipInstances = transform.GetComponentsInChildren<BuiltinEquipmentEffects>();

        var effect = equipInstances.Where(item => item.Effects != null);

        foreach(var c in effect)
        {
            foreach(var g in c.Effects.Where(item => item.name == _effectName))
            {
                var smoothTrail = g.GetComponent<PigeonCoopToolkit.Effects.Trails.SmoothTrail>();
                var smokeTrail = g.GetComponent<PigeonCoopToolkit.Effects.Trails.SmokeTrail>();
                if(smoothTrail != null)
                {
                    smoothTrail.Emit = true;
                }
                if(smokeTrail != null)
                {
                    smokeTrail.Emit = true;
                }
                    
                g.SetActive(true);
            }
        }
    }

    public void StopBuiltinEquipmentEffect(string _effectName)
    {
		BuiltinEquipmentEffects[] equipInstances = transform.GetComponentsInChildren<BuiltinEquipmentEffects>();

        var effect = equipInstances.Where(item => item.Effects != null);

		foreach(var c in effect)
		{
			foreach(var g in c.Effects.Where(item => item.name == _effectName))
			{
				var smoothTrail = g.GetComponent<PigeonCoopToolkit.Effects.Trails.SmoothTrail>();
				var smokeTrail = g.GetComponent<PigeonCoopToolkit.Effects.Trails.SmokeTrail>();
                // Objects with a trail stop emitting but stay active for one more second through
                // DisableEffect, so the trail already drawn can finish; other objects are hidden
                // at once.
                if(smoothTrail != null || smokeTrail != null)
                {
                    if(smoothTrail != null)
                    {
                        smoothTrail.Emit = false;
                    }
                    if(smokeTrail != null)
                    {
                        smokeTrail.Emit = false;
                    }
                    StartCoroutine(DisableEffect(g));
                }
                else
                {
                    g.SetActive(false);
                }
			}
		}
    }

	IEnumerator DisableEffect(GameObject objRef)
    {
        yield return new WaitForSeconds(1.0f);
        objRef.SetActive(false);
	}

    public void ShowTransform(string _transformName)
    {
        Debug.Log("ShowTransform: " + _transformName);
        // Both implicit bool checks below skip the toggle when no transform is found.
        Transform toggleObj = UnityUtil.SearchHierarchyForTransform(transform, _transformName);

        // activeInHierarchy is false under an inactive parent, and SetActive(true) only sets the
        // object's own flag, so in that case the object stays hidden.
        if(toggleObj && !toggleObj.gameObject.activeInHierarchy)
        {
            toggleObj.gameObject.SetActive(true);
        }
    }

    public void HideTransform(string _transformName)
    {
		Debug.Log("HideTransform: " + _transformName);
        Transform toggleObj = UnityUtil.SearchHierarchyForTransform(transform, _transformName);

		if(toggleObj && toggleObj.gameObject.activeInHierarchy)
		{
			toggleObj.gameObject.SetActive(false);
		}
    }
}
