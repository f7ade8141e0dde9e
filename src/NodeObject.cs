using UnityEngine;

/// <summary>
/// Serializable so the Unity inspector can show and edit each placed tile record.
/// </summary>
[System.Serializable]
public class NodeObject{
	//Data relating to the creation of each tile
	public Transform @object;
	public int number;
	public Vector3 Position; //Post transform version
	public Vector3 Rotation;
}
