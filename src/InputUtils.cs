using UnityEngine;
using Jet;

public  class TouchData
{
	public bool		touchDown = false;
	public bool		touchThisFrame = false;
	public bool		releaseThisFrame = false;
	
	public Vector3	position = new Vector3();
	
	public int 		fingerId = -1; // this Touch's index
}

public class InputUtils
{
	private	static	Texture2D		s_DebugTouchTexture;

	static InputUtils()
	{
	}
	
	/// <summary>
	/// Tracks up to tdata.Length fingers across calls and returns how many are held down. Null
	/// slots are filled in.
	/// </summary>
	public static int PollTouchData( TouchData[] tdata )
	{
		// Check debug menu state, bail if we're not in a valid state.
		if( Singleton<DebugMenu>.IsInstanced() )
		{
			// While the debug menu is open or blocking, every slot is replaced, dropping all
			// tracked fingers, and 0 is returned.
			if(	Singleton<DebugMenu>.Instance().IsOpen() || Singleton<DebugMenu>.Instance().ShouldBlockInput() )
			{
				for( int i = 0; i < tdata.Length; i++ )
					tdata[ i ] = new TouchData();
			
				return 0;
			}
		}
	
		for( int tIndex = 0; tIndex < tdata.Length; tIndex++ )
		{
			if( tdata[ tIndex ] == null )
			{
				tdata[ tIndex ] = new TouchData();
			}
			
			// Only the per-frame flags reset here; touchDown, fingerId and position carry over.
			tdata[ tIndex ].releaseThisFrame = false;
			tdata[ tIndex ].touchThisFrame = false;
		}
	
		Touch[] touches = Input.touches;
	
		int tdataIndex = -1;
	
		// Loop through all the touches in the primary Input's library
		foreach( Touch t in touches )
		{
			// find the index to store the touch state
			for( int i = 0; i < tdata.Length; i++ )
			{
				// Find an open slot to store the data
				if( tdataIndex == -1 )
				{
					// The first slot with fingerId -1 is kept as a fallback for a finger not yet
					// tracked.
					if( tdata[ i ].fingerId == -1 )
					{
						tdataIndex = i;
					}
				}
				
				// A slot already holding this finger overrides the fallback chosen earlier.
				if( t.fingerId == tdata[ i ].fingerId )
				{
					tdataIndex = i;
					break;
				}
			}
			
			if( tdataIndex != -1 && tdataIndex < tdata.Length )
			{
				// Only Began claims a slot. Other phases on an unclaimed slot leave touchDown
				// false, so the position is not copied.
				if( t.phase == TouchPhase.Began )
				{
					tdata[ tdataIndex ].fingerId = t.fingerId;
					tdata[ tdataIndex ].touchDown = true;
					tdata[ tdataIndex ].touchThisFrame = true;
				}
				else if( t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled )
				{
					tdata[ tdataIndex ].touchDown = false;
					tdata[ tdataIndex ].releaseThisFrame = true;
				}
				
				// Track the position while the touch is held down
				if( tdata[ tdataIndex ].touchDown )
				{
					tdata[ tdataIndex ].position = t.position;
				}
			}
			
			// Reset so the next touch searches again from scratch.
			tdataIndex = -1;
		}
		

		int numNowDown = 0;
		
		for( int i = 0; i < tdata.Length; i++ )
		{
			TouchData tData = tdata[ i ];
			
			if( tData.touchDown )
			{
				numNowDown++;
			}
		}
		
		return numNowDown;
	}
	
	public static void DrawDebugGUI( TouchData[] data )
	{
	}
}
