/*
 * Plays this object's ParticleSystem 2.5 seconds after Start, then again every 2.5 seconds.
 */
using UnityEngine;

public class SparksParticlePlay : MonoBehaviour
{

	private void Start()
	{
		Example();
	}

	void Example()
	{
		InvokeRepeating("PlayParticleEffect", 2.5f, 2.5f);
	}
	void PlayParticleEffect()
	{
		gameObject.GetComponent<ParticleSystem>().Play();
	}

}
