// Stand-in for the community SimpleSmoothMouseLook camera script: a behaviour the files only switch on and off.
using UnityEngine;

public class SimpleSmoothMouseLook : MonoBehaviour
{
}
