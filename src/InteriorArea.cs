/*
 * Holds an area's inside and outside mesh objects and has no behavior of its own.
 */
using UnityEngine;

public class InteriorArea : MonoBehaviour {

	public GameObject[] InsideMeshes;
	public GameObject[] OutsideMeshes;
}
