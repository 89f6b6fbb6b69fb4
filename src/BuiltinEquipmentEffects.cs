/*
 * Holds an array of effect game objects for other code to read.
 */
using UnityEngine;

public class BuiltinEquipmentEffects : MonoBehaviour
{
	public GameObject[] Effects;
}
