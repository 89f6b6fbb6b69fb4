using UnityEngine;

public class PlayMovieOnWake : MonoBehaviour
{

	// Use this for initialization
	void Awake () {		
		// The result of this call is not used.
		gameObject.GetComponent<UITexture>();
	}
}
