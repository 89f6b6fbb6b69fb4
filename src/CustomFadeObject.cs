/*
 * Fades a hierarchy out by switching every renderer's materials to transparent shaders and
 * animating their "_Alpha" float. FadeOut walks the children once, recording each renderer's
 * original shaders and layer in fadeObjects, swapping in replacements, moving the object to the
 * transparent layer and deactivating particle-system children. Update then moves alpha from
 * FadeStartAlpha to FadeEndAlpha over FadeSpeed seconds and, when it finishes, notifies a target
 * object. Reset puts the recorded shaders back, reactivates the particle children and empties the
 * list, so a later FadeOut captures the renderers afresh.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CustomFadeObject : MonoBehaviour
{
    public float FadeStartAlpha = 1.0f;
    public float FadeEndAlpha;
    public float FadeSpeed = 1.0f;
    public bool FadeOnStart = false;
    public bool FadeOnEnable;
    public bool ResetOnDisable;
    public bool ResetOnDetach = true;
    public GameObject FadeCompleteTarget;
    public string FadeCompleteAction;

    private List<FadeData> fadeObjects = new List<FadeData>();
    private float currentAlpha = 1.0f;

    static CustomFadeObject()
    {
        // Shaders whose names appear here get a matching transparent variant; any other shader
        // falls back to defaultReplacementShader.
        replacementShaders = new Dictionary<string, string>
        {
            { "Hidden/Nature/Tree Creator Bark Optimized", "Custom Nature/Tree Creator Bark Optimized - Transparent" },
            { "Nature/Tree Creator Leaves Fast", "Custom Nature/Tree Creator Leaves Fast - Transparent" },
            { "Hidden/Nature/Tree Creator Leaves Fast Optimized", "Custom Nature/Tree Creator Leaves Fast Optimized - Transparent" },
            { "Hidden/Nature/Tree Creator Leaves Optimized", "Custom Nature/Tree Creator Leaves Optimized - Transparent" },
            { "Nature/SpeedTree", "Custom Nature/Tree Creator Leaves Optimized - Transparent" }
        };

        defaultReplacementShader = "Custom/CustomShader_Transparent";
    }

    // Use this for initialization
    private void Start()
    {
        if (FadeOnStart)
        {
            FadeOut();
        }
    }

    private void OnEnable()
    {
        if (FadeOnEnable)
        {
            FadeOut();
        }
    }

    private void OnDisable()
    {
        if (ResetOnDisable)
        {
            Reset();
        }
    }

    void OnDestroy()
    {
        if (ResetOnDetach)
        {
            Reset();
        }
    }

    public void FadeOut()
    {
        isFading = true;    
        // Resetting alpha and elapsed time restarts the fade from the beginning even if one is
        // already running.
        currentAlpha = FadeStartAlpha;                    
        timeElapsed = 0f;
        // Transforms already in fadeObjects are skipped, so a repeated FadeOut keeps the
        // originally captured shaders rather than recording the transparent ones as originals.
        GetFadeObjects(transform);
        SetEffects(transform, false);
    }

    public void Reset()
    {
        // Restores shaders only; the layers stored in FadeData are not applied back here.
        foreach (FadeData _fadeData in fadeObjects)
        {
            SetShaderInAllMaterials(_fadeData.Obj.GetComponent<Renderer>(), _fadeData, false);
        }

        SetEffects(transform, true);

        fadeObjects.Clear();
    }

    private float timeElapsed;
    bool isFading = false;

    private void Update()
    {
        if (isFading)
        {
            timeElapsed += Time.deltaTime;
            // Clamping to FadeSpeed makes alphaNormalized land exactly on 0 once the duration has
            // passed, which ends the fade. Example: FadeSpeed 2, elapsed 1.5, start 1, end 0 gives
            // alphaNormalized 0.25 and alpha 0.25.
            float trueTimeElapsed = Mathf.Min(timeElapsed, FadeSpeed);

            float alphaNormalized = 1f - trueTimeElapsed / FadeSpeed;           
            if (isFading)
            {
                currentAlpha = FadeEndAlpha + ((FadeStartAlpha - FadeEndAlpha) * alphaNormalized);
                foreach (FadeData _fadeData in fadeObjects)
                {
                    if (_fadeData.Obj.GetComponent<Renderer>() != null)
                    {
                        SetFloatInAllMaterials(_fadeData.Obj.GetComponent<Renderer>(), "_Alpha", currentAlpha);
                    }
                }
            }

            if (alphaNormalized == 0)
            {
                isFading = false;

                // The callback only fires when an action name is set; an IFadeHandler on the
                // target takes precedence, in which case the name acts only as an on switch.
                if(FadeCompleteAction != null && FadeCompleteAction != "")
                {
                    // Without an explicit target the notification goes to this object itself.
                    GameObject _target = FadeCompleteTarget != null ? FadeCompleteTarget : gameObject;
                    IFadeHandler _handler = _target.GetComponent<IFadeHandler>();
                    if(_handler != null)
                    {
                        _handler.OnFadeComplete(transform);
                    }
                    else
                    {
                        _target.SendMessage(FadeCompleteAction, transform, SendMessageOptions.DontRequireReceiver);                                            
                    }
                }
            }
        }
    }

    private void GetFadeObjects(Transform trans)
    {
        // When a transform is already recorded, its whole subtree is skipped too, because the
        // recursion below sits inside this check.
        if ( !fadeObjects.Any(item => item.Obj == trans) )
        {
            // Particle renderers keep their shaders; SetEffects hides those objects instead.
            if (trans.GetComponent<Renderer>() != null && trans.GetComponent<ParticleSystem>() == null)
            {
                Tree _tree = GetComponent<Tree>();
                FadeData _fadeData = new FadeData();

                _fadeData.Obj = trans;
                // Renderer.materials hands back per-renderer material instances, so the shader
                // swaps and alpha writes do not touch shared materials.
                int materialCount = trans.GetComponent<Renderer>().materials.Length;
                _fadeData.OriginalShaders = new Shader[materialCount];

                for ( int i = 0; i < materialCount; i++)
                {
                    _fadeData.OriginalShaders[i] = trans.GetComponent<Renderer>().materials[i].shader;
                }

                // The layer is stored before it is overwritten with the transparent layer below.
                _fadeData.Layer = trans.gameObject.layer;
                fadeObjects.Add(_fadeData);

                SetShaderInAllMaterials(trans.GetComponent<Renderer>(), _fadeData, true);

                trans.gameObject.layer = UnityUtil.TransparentFXLayer;              
            }

            for (int i = 0; i < trans.childCount; i++)
            {
                Transform myChild = trans.GetChild(i);
                GetFadeObjects(myChild);
            }
        }
    }

    private void SetEffects(Transform Parent, bool Enable)
    {
        // Only descendants are visited; a particle system on Parent itself is left active.
        for (int i = 0; i < Parent.childCount; i++)
        {
            Transform myChild = Parent.GetChild(i);
            if (myChild.GetComponent<ParticleSystem>())
            {
                myChild.gameObject.SetActive(Enable);
            }

            SetEffects(myChild, Enable);
        }
    }

    private void SetFloatInAllMaterials(Renderer r, string Property, float Val)
    {
        if (r == null)
        {
            return;
        }

        for (int j = 0; j < r.materials.Length; j++)
        {
            r.materials[j].SetFloat(Property, Val);
        }
    }

    private void SetColorInAllMaterials(Renderer r, string Property, Color Val)
    {
        if (r == null)
        {
            return;
        }

        for (int j = 0; j < r.materials.Length; j++)
        {
            r.materials[j].SetColor(Property, Val);
        }
    }

    private void SetShaderInAllMaterials(Renderer r, FadeData f, bool isFading)
    {
        if (r == null)
        {
            return;
        }

        for (int j = 0; j < r.materials.Length; j++)
        {
            Shader shader;
            if( isFading )
            {
                // The lookup uses the material's current shader name, so a material already on a
                // replacement shader falls through to the default.
                if(replacementShaders.ContainsKey(r.materials[j].shader.name))
                {
                    shader = Shader.Find(replacementShaders[r.materials[j].shader.name]);                    
                }
                else
                { 
                    shader = Shader.Find(defaultReplacementShader);                   
                } 
            }
            else
            {
                // Index j lines up with OriginalShaders captured in GetFadeObjects, which relies
                // on the renderer's material count staying the same.
                shader = f.OriginalShaders[j];
            }

            if (r.materials[j].shader != shader)
            {
                r.materials[j].shader = shader;
            }
        }
    }

    /// <summary>
    /// Per-renderer record of what is needed to undo the fade: the transform, its shaders in
    /// material order and its original layer.
    /// </summary>
    private class FadeData
    {
        public Transform Obj;
        public Shader[] OriginalShaders;
        public Color OriginalSolidColor;
        public int Layer;
    }

    static Dictionary<string, string> replacementShaders;
    static string defaultReplacementShader;
}
