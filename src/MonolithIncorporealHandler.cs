/*
 * Drives the _IncorporealRatio shader value on every child Renderer from the MobileInstance's
 * Ratio stat. Start and OnEnable set the shader straight to the stat, while Update eases toward a
 * changed stat and then caps it. currentRatio is the last fully applied value, desiredRatio is the
 * stat, lerpedRatio is the blend in progress and t is its progress, and UpdateRatio and CapRatio
 * share all four. Separately, EndTurn notifications set an Animator bool on the Model child.
 */
using UnityEngine;
using Shards;

public class MonolithIncorporealHandler : MonoBehaviour 
{
    MobileInstance                  instanceRef;
    private Renderer[]              meshRenderers;
    [SerializeField]
    private float                   currentRatio;
    [SerializeField]
    private float                   lerpedRatio;
    [SerializeField]
    private float                   desiredRatio;
    [SerializeField]
    private float                   t;
    private int                     incorporealID;
    private Animator                animator;
    
    void Start()
    {
        instanceRef         = GetComponent<MobileInstance>();
        meshRenderers       = GetComponentsInChildren<Renderer>();
        animator            = transform.Find("Model").GetComponent<Animator>();
        incorporealID       = Shader.PropertyToID("_IncorporealRatio");

        if(instanceRef != null)
        {
            if(instanceRef.StatValues.ContainsKey("Ratio"))
            {
                CapRatio((float)instanceRef.StatValues["Ratio"].CurValue);
            }
        }
    }



    void OnEnable() 
    {
        // On the first enable this runs before Start, so instanceRef is still null and Start sets
        // the value. Later re-enables set the shader straight to the current stat.
        if(instanceRef == null) 
        {
            return;
        }

        if(instanceRef.StatValues.ContainsKey("Ratio"))
        {
            CapRatio((float)instanceRef.StatValues["Ratio"].CurValue);
        }
    }

    void Update()
    {
        if(instanceRef == null)
        {
            return;
        }
        if(instanceRef.StatValues.ContainsKey("Ratio"))
        {
            desiredRatio = (float)instanceRef.StatValues["Ratio"].CurValue;
            // A gap of more than 0.01 between the blend and the stat keeps the blend running. Once
            // the blend is within 0.01, the cap is set to the exact stat and t resets. Example:
            // from 0 to 1, t grows by 0.5 per second, so lerpedRatio is 0.5 after one second and
            // passes 0.99 near two seconds, when CapRatio(1) takes over.
            if(desiredRatio - lerpedRatio > 0.01f || desiredRatio - lerpedRatio < -0.01f)
            {
                UpdateRatio();
            }
            else if(desiredRatio - currentRatio > 0.01f || desiredRatio - currentRatio < -0.01f)
            {
                CapRatio(desiredRatio);
            }
        }
    }

    void UpdateRatio()
    {
        // Mathf.Lerp clamps t to 1, so the blend never overshoots. Each blend starts from
        // currentRatio, not from the last lerped value.
        t += Time.deltaTime * 0.5f;
        lerpedRatio = Mathf.Lerp(currentRatio, desiredRatio, t);
        for(int i = 0; i < meshRenderers.Length; i++)
        {
            meshRenderers[i].material.SetFloat(incorporealID, lerpedRatio);
        }
    }

    //call this after a new ratio is fully grown to move the cap up
    void CapRatio(float ratio)
    {
        for(int i = 0; i < meshRenderers.Length; i++)
        {
            meshRenderers[i].material.SetFloat(incorporealID, ratio);
        }
        t = 0f;
        currentRatio = ratio;
    }

    void NotifyObjectPropertyChanged(System.Object[] args)
    {
        string propName = (string)args[0];

        if (propName == "EndTurn") 
        {
            bool isEndTurn = (bool)args[1];
            if (animator) 
            {
                animator.SetBool("EndTurn", isEndTurn);
            }
            else 
            {
                // Finds the Animator on the Model child again when none is cached, so a
                // notification handled before Start still reaches it.
                animator = transform.Find("Model").GetComponent<Animator>();
                if (animator) 
                {
                    animator.SetBool("EndTurn", isEndTurn);
                }
            }
        }
        
    }
}
