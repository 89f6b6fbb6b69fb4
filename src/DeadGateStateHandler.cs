/*
 * Shows the meshes of a gate as a stage index: every mesh whose position in StateMeshes is below
 * the index is active. For example, index 2 with four meshes turns on 0 and 1 and turns off 2 and
 * 3.
 */
using UnityEngine;

public class DeadGateStateHandler : MonoBehaviour, IStateHandler {


	public GameObject[] StateMeshes;



	private int stateIndex = 0;

	private void SetVisualState(int _stateIndex)
	{
		// Meshes are touched only when the index changes, so a first call with 0 leaves them as
		// they are.
		if ( _stateIndex != stateIndex )
		{
			for ( int i = 0 ; i < StateMeshes.Length ; ++i )
			{
				if ( StateMeshes[i] != null )
				{
					if ( i < _stateIndex )
						StateMeshes[i].SetActive( true );
					else
						StateMeshes[i].SetActive( false );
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
