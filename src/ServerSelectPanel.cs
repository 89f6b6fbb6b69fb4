/*
 * MonoBehaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;



public class ServerSelectPanel : MonoBehaviour
{
    void Start () {
        
	}
    
    void Update() {
        
    }
}
