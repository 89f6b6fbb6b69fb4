/*
 * Holds the door type and scene references that DoorInstance uses for visuals.
 */
using UnityEngine;

public class DoorObject : ClientObject
{
    public string DoorType = "";
    public Animation AnimationObj;      //Legacy component
    public Animator AnimatorObj;        //Animator component
    public GameObject LockMesh;
}
