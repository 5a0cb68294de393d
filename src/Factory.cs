/*
 * Shows a factory's damage by giving its model two materials: a body material for the clamped
 * level and a smoke material.
 */
using UnityEngine;

public class Factory : MonoBehaviour, IExplodable
{
	public GameObject factory_model;
	public Material[] materials;
	public Material normal_smoke;
	public Material burnt_smoke;

	/// set destruction level
	public void setDestructionLevel(int level)
	{
		// init
		Material[] mat;
		if (level >= materials.Length)
			level = materials.Length-1;

		mat = new Material[2];
		mat[0] = materials[level];

		// Burnt smoke is used only when the clamped level equals the maximum object destruction
		// level.
		if (level == GameSetup.MAX_DEST_LEVEL_FOR_OBJECTS)
			mat[1] = burnt_smoke;
		else
			mat[1] = normal_smoke;

		// set material
		factory_model.renderer.materials = mat;
	}

	/// get game object
	public GameObject getObject() { return gameObject; }
} // Factory
