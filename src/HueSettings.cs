using UnityEngine;

// Apply this to mobile prefabs to exempt all materials from hueing, or specific materials (by index)
public class HueSettings : MonoBehaviour {
	
	public bool DoNotColor;
	/// <summary>
	/// Each entry matches the material at the same index.
	/// </summary>
	public bool[] DoNotColorMaterials;
}
