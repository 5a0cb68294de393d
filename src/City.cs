/*
 * Shows a city's damage by setting its model's material for the given destruction level. Levels
 * past the end use the last material.
 */
using UnityEngine;

public class City : MonoBehaviour, IExplodable
{
	public GameObject city_model;
	public Material[] materials;

	/// set destruction level
	public void setDestructionLevel(int level)
	{
		if (level >= materials.Length)
			level = materials.Length-1;

		city_model.renderer.material = materials[level];
	}
	
	/// get game object
	public GameObject getObject() { return gameObject; }
} // City
