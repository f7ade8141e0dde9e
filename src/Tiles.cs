using UnityEngine;

/// <summary>
/// Serializable so each layout's tile prefab can be assigned in the inspector.
/// </summary>
[System.Serializable]
public class Tiles{
	public Transform island;
	public Transform wall;
	public Transform corner;
	public Transform threeProng;
	public Transform cross;
	public Transform edge;
	public Transform empty; //Only used to know wheter the array given is blank
}
