using UnityEngine;

/// <summary>
/// Used to handle loading the next scene.
/// </summary>
public class LevelLoader : MonoBehaviour
{
	// A list of the various states the loader component can be in,
	// used to determine which fade to perform and do cleanup
    public enum LoadState
    {
        Start = 0,
        EnterFadeOut,
        EnterFadeIn,
        Loading,
        ExitFadeOut,
        ExitFadeIn,
        Done,
    }

    // public members
    public LoadState CurState;
    public Camera LoaderCamera;
    public float MinLoadTime = 3.0f;
    /// <summary>
    /// Only MinLoadTime is read by the timing check.
    /// </summary>
    public float MinimumLoadTime = 3.0f;

    // private members
    private CameraFade fadeEffect;
    private bool loadComplete;
    private float loadStart;

	// we always load the same scene and display it behind the loading gui
    public static string LoadingScene = "Wormhole";

	// We need to track the scene that is currently active so we can destory the
	// elements at load time
    private static GameObject[] markedForDeletion = null;
    public static string SceneToLoad = null;

    /// <summary>
    /// Given a scene name, load that scene!
    /// </summary>
    /// <param name="sceneName"></param>
    public static void LoadScene(string sceneName)
    {
        SceneToLoad = sceneName;
        // Everything present before the transition scene is added is captured here, so the
        // transition scene and the next scene survive the cleanup in Update.
        markedForDeletion = (GameObject[])Object.FindSceneObjectsOfType(typeof(GameObject));
        Application.LoadLevelAdditiveAsync(LoadingScene);
		CameraFade fader = Camera.main.GetComponent<CameraFade>();
		if (fader != null)
		{
			fader.StartFade (new Color (1, 1, 1, 1), 2.0f);
		}
    }

    public bool LoadComplete
    {
        set
        {
            // Any assignment, even false, marks the load as complete; it cannot be reset.
            loadComplete = true;
        }
    }

    // Use this for initialization
    void Start()
    {
        Debug.Log("CurState = LoadState.EnterFadeOut");
		if( Camera.main != null )
		{
			fadeEffect = Camera.main.GetComponent<CameraFade>();
			LoaderCamera.gameObject.SetActive( false );
		}
		else
		{
	        LoaderCamera.gameObject.SetActive( true );
		}
	
        // Without a main camera fadeEffect stays null, CurState is left at Start and Update never
        // leaves that state, so no scene is loaded and nothing is removed.
        if (fadeEffect != null)
        {
			CurState = LoadState.EnterFadeOut;

			fadeEffect.CurrentColor = new Color(1, 1, 1, 0);
			fadeEffect.StartFade(new Color(1, 1, 1, 1), 1.0f);
		}
    }

    // Update is called once per frame
    void Update()
    {
		if (CurState == LoadState.EnterFadeOut && !fadeEffect.IsFading)
		{
            Debug.Log("CurState = LoadState.EnterFadeIn");
            CurState = LoadState.EnterFadeIn;
			Camera curCam = Camera.main;
	        // The loader camera takes over before the main camera is switched off, so there is
	        // always a camera rendering.
	        LoaderCamera.gameObject.SetActive(true);
			if( curCam != null )
				curCam.gameObject.SetActive(false);
			fadeEffect = LoaderCamera.GetComponent<CameraFade> ();
			fadeEffect.CurrentColor = new Color (1, 1, 1, 1);
			fadeEffect.StartFade (new Color (1, 1, 1, 0), 1.0f);
		}
		if (CurState == LoadState.EnterFadeIn) 
		{
            //wait until all login data has arrived before loading
            if (GameObjectSingleton<ApplicationController>.Instance.GameLaunched)
            {
                Debug.Log("CurState = LoadState.Loading");
			    CurState = LoadState.Loading;
			    loadStart = Time.time;
                Application.LoadLevelAdditiveAsync(SceneToLoad);
            }
		} 
		else if (CurState == LoadState.Loading) 
		{
			// Both the completion flag and MinLoadTime must hold; with MinLoadTime 3 and a load
			// finishing at 1 second, the old scene stays until past 3 seconds.
			if ( loadComplete && (Time.time - loadStart) > MinLoadTime ) {
				foreach( GameObject go in markedForDeletion )
				{
					Destroy( go );
				}

                Debug.Log("CurState = LoadState.FadeOut");
                CurState = LoadState.ExitFadeOut;
				//need to fade out the wormhole after loading for flash reduction.
				fadeEffect.StartFade( new Color(1, 1, 1, 1), 1.0f);
			}
		} 
		else if (CurState == LoadState.ExitFadeOut) 
		{
			if( !fadeEffect.IsFading )
			{
				Debug.Log("CurState = LoadState.FadeIn");
				CurState = LoadState.ExitFadeIn;
				// Camera.main here must come from the newly loaded scene, since the old main
				// camera was deactivated and its objects destroyed.
				Camera.main.gameObject.SetActive( true );
				LoaderCamera.gameObject.SetActive( false );
				fadeEffect = Camera.main.GetComponent<CameraFade>();
				fadeEffect.CurrentColor = new Color(1, 1, 1, 1);
				fadeEffect.StartFade(new Color(1, 1, 1, 0), 1.0f);
			}
		} 
		else if (CurState == LoadState.ExitFadeIn) 
		{
			if( !fadeEffect.IsFading )
			{
				CurState = LoadState.Done;
				// The loader removes itself once faded in, so a later LoadScene gets a fresh
				// instance.
				Destroy( gameObject );
			}
		}
    }
}
