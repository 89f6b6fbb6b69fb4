/*
 * Makes the attached camera render a depth-and-normals texture every time the component is
 * enabled, including in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraEnableDepthNormals : MonoBehaviour 
{ 
  void OnEnable() 
  { 
    GetComponent<Camera>().depthTextureMode = DepthTextureMode.DepthNormals; 
  } 
}
