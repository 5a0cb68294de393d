/*
 * Shows one randomly chosen explosion variant among its children, plays the explosion sound, and
 * destroys its own game object once more than five seconds have passed.
 */
using System;
using UnityEngine;

public class Explosion : MonoBehaviour
{
	public GameObject[] explosions;

	private float m_time;

	private void Start()
	{
		for (int i = 0; i < this.explosions.Length; i++)
		{
			this.explosions[i].SetActive(false);
		}
		if (this.explosions.Length > 0)
		{
			this.explosions[UnityEngine.Random.Range(0, this.explosions.Length)].SetActive(true);
		}
		SoundTrack.instance.playExplosion();
	}

	private void Update()
	{
		this.m_time += Time.deltaTime;
		if (this.m_time > 5f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
