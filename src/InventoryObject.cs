/*
 * Scales and optionally rotates an object while it is in an inventory scene, and restores its
 * earlier world rotation and local scale on exit.
 */
using UnityEngine;

public class InventoryObject : MonoBehaviour
{
	public float InventoryScale = 1f;

	public Vector3 InventoryRotation;

	private bool inInventory;

	private Quaternion oldRotation;

	private Vector3 oldScale;

	public void OnEnterInventory(ContainerScene _invScene)
	{
		// Only the first entry saves the originals, so repeated entries without an exit don't
		// overwrite them with inventory values.
		if (!inInventory)
		{
			oldRotation = base.transform.rotation;
			oldScale = base.transform.localScale;
			inInventory = true;
		}

		if (_invScene != null && _invScene.ApplyInventoryRotation)
		{
			base.transform.rotation = Quaternion.Euler(InventoryRotation);
		}

		base.transform.localScale = new Vector3(InventoryScale, InventoryScale, InventoryScale);
	}

	public void OnExitInventory()
	{
		if (inInventory)
		{
			base.transform.rotation = oldRotation;
			base.transform.localScale = oldScale;
			inInventory = false;
		}
	}
}
