/*
 * When an attached particle system is enabled, waits out its duration plus start lifetime, then
 * calls Recycle on it.
 */
using UnityEngine;
using System.Collections;

public class ParticleSelfDestruct : LittleMissBehaviour
{
	void OnEnable ()
	{
		if(gameObject.GetComponent<ParticleSystem>())
		{
			// A 2s duration with 1s start lifetime gives 3s, enough for the last emitted particle
			// to die.
			float wait =  gameObject.GetComponent<ParticleSystem>().duration +  gameObject.GetComponent<ParticleSystem>().startLifetime;
			StartCoroutine(RecycleMe(wait));
		}
	}

    IEnumerator RecycleMe(float wait)
    {
        yield return new WaitForSeconds(wait);
        particleSystem.Recycle();
    }
}
