using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SkyboxClearFix : MonoBehaviour
{
    void Start()
    {

    }

    private void OnPreRender()
    {
        // Runs only for skybox-clearing cameras; true also clears depth.
        if (GetComponent<Camera>().clearFlags == CameraClearFlags.Skybox)
        {
            GL.ClearWithSkybox(true, GetComponent<Camera>());
        }
    }
}
