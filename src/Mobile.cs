using UnityEngine;

/// <summary>
/// Mobile is a class for dynamic objects that can move through
/// the world via some level of dynamic control.
/// </summary>
public class Mobile : ClientObject
{
    /// <summary>
    /// A flag for whether the mobile has custom animations or not.
    /// </summary>
    public bool HasCustomAnimations;

    /// <summary>
    /// Determines how fast this mobile plays the run animation.
    /// </summary>
    public float RunAnimSpeed = 0.2f;

    /// <summary>
    /// Determines how fast this mobile plays the walk animation.
    /// </summary>
    public float WalkAnimSpeed = 0.66f;

    /// <summary>
    /// Something to represent the reference of this mobile's local cloth colliders
    /// </summary>
    public CapsuleCollider[] clothSimColliders;
}
