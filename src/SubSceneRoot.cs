using UnityEngine;

/// <summary>
/// Allows the Sub Scene Controller instance to control the unity scene objects
/// </summary>
public class SubSceneRoot : MonoBehaviour
{ 
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
