using UnityEngine;

public class DebugFollowTerrainHeight : MonoBehaviour
{	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Snaps the object's height to the terrain under its x and z every frame while a game
		// world exists.
		if(GameWorld.GetInstance() != null)
		{ 
			Vector3 pos = transform.position;
			float testHeight = GameWorld.GetInstance().GetTerrainHeight(pos.x, pos.z);
			pos.y = testHeight;
			transform.position = pos;
		}
	}
}
