using UnityEngine;

/// <summary>
/// Opens or closes the door appropriately given a change on the DoorState objectproperty.
/// Should be applied to the root GameObject of the door animation.
/// </summary>
public class KeepDoorObjectProperty : MonoBehaviour
{
	/// <summary>
	/// Fetched lazily in UpdateState, so it works whether Start or a property notification comes
	/// first.
	/// </summary>
	Animation animComp;
	
    void Start()
    {
        DynamicObject dynamicObject = GetComponent<DynamicObject>();
        if (dynamicObject)
		{
			string doorState = dynamicObject.GetObjectProperty<string>("DoorState");
			UpdateState(doorState);
        }
    }

	/// <summary>
	/// Called when an object property changes, should have parameters (string propertyName, object value)
	/// </summary>
	/// <param name="args"></param>
	void NotifyObjectPropertyChanged(object[] args)
	{
		string propName = (string)args[0];
		// args[1] is cast before the name check, so every property notified here must carry a
		// string or null.
		string value = (string)args[1];
		if (propName == "DoorState")
		{
			UpdateState(value);
		}
	}
	
	void UpdateState(string stateName)
    {
        // The Animation must be on this GameObject and hold the named clips; a missing clip name
        // gives a null state here.
        if(animComp == null)
		{
			animComp = GetComponent<Animation>();
		}
		
		// Doors will be spawned as either closed or open, if this happens to spawn as one of the
		// non-intact states we need to fix the animation this does.
		if (stateName == "Default")
		{
			// Speed 0 at time 0 holds the open clip frozen on its first frame.
			animComp["KeepWoodDoorOpen"].speed = 0f;
			animComp["KeepWoodDoorOpen"].time = 0f;
			animComp.Play("KeepWoodDoorOpen");
		}
		else if (stateName == "Impact1" || stateName == "Impact2")
        {
			animComp["KeepWoodDoorOpen"].speed = 1f;
			animComp["KeepWoodDoorOpen"].time = 0f;
			animComp.Play("KeepWoodDoorImpact");
        }
		else if (stateName == "Destroy")
        {
			animComp["KeepWoodDoorOpen"].speed = 1f;
			animComp["KeepWoodDoorOpen"].time = 0f;
			animComp.Play("KeepWoodDoorOpen");
		}
		else if (stateName == "Repair")
        {
			// Plays the close clip forward from its start.
			animComp["KeepWoodDoorClose"].speed = 1f;
			animComp["KeepWoodDoorClose"].time = 0f;
			animComp.Play("KeepWoodDoorClose");
		}
		else if (stateName == "Open")
        {
			// Holds the close clip frozen on its first frame. Unlisted or null states change
			// nothing.
			animComp["KeepWoodDoorClose"].speed = 0f;
			animComp["KeepWoodDoorClose"].time = 0f;
			animComp.Play("KeepWoodDoorClose");
		}
	}
}
