using UnityEngine;

public class HiddenObject : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
		// Hides the renderer and stops Update; the GameObject itself stays active.
		GetComponent<Renderer>().enabled = false;
		this.enabled = false; // turn off update on hidden object
	}
}
