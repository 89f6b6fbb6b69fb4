/*
 * Activates only the StateMeshes entry at the requested index and deactivates the others, skipping
 * null slots.
 */
using UnityEngine;

public class AlternateMeshStateHandler : MonoBehaviour, IStateHandler
{
	public GameObject[] StateMeshes;
	
	int stateIndex = 0;
	
	void SetVisualState(int _stateIndex)
	{
		// A repeated index does nothing, and since stateIndex starts at 0, a first request for 0
		// leaves the meshes as they were placed.
		if (stateIndex != _stateIndex)
		{
			for (int i=0; i<StateMeshes.Length; i++)
			{
				if (StateMeshes[i] != null)
				{
					if (_stateIndex == i)
					{
						StateMeshes[i].SetActive(true);
					}
					else
					{
						StateMeshes[i].SetActive(false);
					}
				}
			}
		}
		stateIndex = _stateIndex;
	}
	
	public void UpdateVisualState(int _stateIndex)
	{
		SetVisualState(_stateIndex);
	}
}
