/*
 * Base class whose subclasses supply a prefab, Setup and Init.
 */
using UnityEngine;

public abstract class BralatraSpecial : MonoBehaviour
{
	public abstract GameObject GetPrefab();
	public abstract void Setup();
	public abstract void Init();
}
