// Stand-in for the standard MouseOrbit camera script: a behaviour the files only switch on and off.
using UnityEngine;

public class MouseOrbit : MonoBehaviour
{
}
