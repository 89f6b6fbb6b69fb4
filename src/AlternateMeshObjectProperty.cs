/*
 * Shows one group of GameObjects at a time: the MeshState whose Name equals a string object
 * property. Start reads the current value from a DynamicObject on the same GameObject.
 * NotifyObjectPropertyChanged re-applies the value when that property changes; it expects the
 * property name in args[0] and the new value in args[1].
 */
using UnityEngine;
using System;

public class AlternateMeshObjectProperty : MonoBehaviour
{
	[Serializable]
	public class MeshState
	{
		public string Name;
		public GameObject[] Meshes;
	}

	public string propertyName;
	public MeshState[] meshStates;
	
	void Start()
	{
		DynamicObject dynObj = GetComponent<DynamicObject>();
		if( dynObj )
		{
			string curMeshName = dynObj.GetObjectProperty<string>(propertyName);

			Toggle(curMeshName);
		}
	}

	void NotifyObjectPropertyChanged(object[] args)
	{
		string propertyName = (string)args[0];

		string meshName = (string)args[1];

		if( propertyName == this.propertyName )
		{
			Toggle(meshName);
		}
	}
	
	void Toggle(string meshName)
	{
		foreach( var meshState in meshStates )
		{
			// A value matching no state's Name hides every mesh in every group.
			var meshIsActive = meshState.Name == meshName;

			foreach( var mesh in meshState.Meshes )
			{
				mesh.SetActive(meshIsActive);
			}
		}
	}
}
