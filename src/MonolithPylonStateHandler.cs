/*
 * Mirrors a DestructibleInstance's charge on the pylon visuals. Each frame, the Charge stat's fill
 * fraction goes to _EmissionControl on every child MeshRenderer. The IsCharged object property
 * drives an IsCharged bool on the Animator of the Monolith_Pylon_MESH child. The Get helpers
 * resolve references lazily and keep any reference already cached. IsCharged is read at Start,
 * again one frame after each re-enable, and whenever a change notification arrives.
 */
using System.Collections;
using UnityEngine;
using Shards;
using SymetiaFramework.Extension;


public class MonolithPylonStateHandler : MonoBehaviour 
{
    DestructibleInstance            instanceRef;
    MeshRenderer[]                  meshRenderers;

    private Animator animator;


    void Start()
    {
        GetInstanceRef();
        GetMeshRenderers();
        GetAnimator();

        bool isCharged          = (bool)instanceRef.GetObjectProperty("IsCharged");
        SetAnimatorIsCharged(isCharged);
    }

    void OnEnable()
    {
        // OnEnable precedes Start on the first enable, so with no reference yet this skips and
        // leaves the first read to Start.
        if (!instanceRef)
        {
            return;
        }

        // The coroutine is started by name, so this string must match DelayedChargeCheck exactly.
        StartCoroutine("DelayedChargeCheck");
    }

    private IEnumerator DelayedChargeCheck() 
    {
        yield return null;
        bool isCharged          = (bool)instanceRef.GetObjectProperty("IsCharged");
        SetAnimatorIsCharged(isCharged);
    }

    void NotifyObjectPropertyChanged(System.Object[] args)
    {

        string propName = (string)args[0];
        // Resolves the Animator on demand, so a notification handled before Start still has one to
        // set.
        if(animator == null) {
            GetAnimator();
        }

        if (propName == "IsCharged")
        {
            SetAnimatorIsCharged((bool)args[1]);
        }
    }

    void SetAnimatorIsCharged(bool isCharged) {
        animator.SetBool("IsCharged", isCharged);
    }

    void UpdatePylonCharge()
    {
        if(instanceRef == null)
        {
            return;
        }
        if(instanceRef.StatValues.ContainsKey("Charge"))
        {
            double fillRatio                    = 0.0;

            double charge                       = instanceRef.StatValues["Charge"].CurValue;
            double maxCharge                    = instanceRef.StatValues["Charge"].MaxValue;
            // Example: a CurValue of 30 and a MaxValue of 120 give 0.25. A MaxValue of 0 makes
            // this double division give infinity or NaN instead of throwing.
            fillRatio                           = charge / maxCharge;

            for(int i = 0; i < meshRenderers.Length; i++)
            {
                meshRenderers[i].material.SetFloat("_EmissionControl", (float)fillRatio);
            }
        }
    }

    void Update()
    {
        UpdatePylonCharge();
    }



    void GetAnimator()
    {
        animator = animator != null ? animator : transform.Find("Monolith_Pylon_MESH").GetComponent<Animator>();
    }

    void GetMeshRenderers()
    {
        meshRenderers = meshRenderers != null ? meshRenderers : GetComponentsInChildren<MeshRenderer>();
    }

    void GetInstanceRef()
    {
        instanceRef = instanceRef != null ? instanceRef : GetComponent<DestructibleInstance>();
    }
}
