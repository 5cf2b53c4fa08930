/*
 * On enable, turns off emission on every particle system in this object and its children, then one
 * frame later turns emission back on and restarts them all.
 */
using UnityEngine;
using System.Collections;

public class CFX_ShurikenThreadFix : MonoBehaviour
{
	void OnEnable()
	{
		systems = GetComponentsInChildren<ParticleSystem>(); 
		foreach (ParticleSystem ps in systems)
		{
			ParticleSystem.EmissionModule em = ps.emission;
			em.enabled = false;
		}
		StartCoroutine("WaitFrame");
	}
	
	ParticleSystem[] systems;
	IEnumerator WaitFrame()
	{
		yield return null;
		
		foreach (ParticleSystem ps in systems)
		{
			ParticleSystem.EmissionModule em = ps.emission;
			em.enabled = true;
			ps.Play(true);
		}
	}
}
