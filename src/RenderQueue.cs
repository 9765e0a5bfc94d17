/*
 * Maps named draw layers to render queue numbers. Each terrain layer sits ten above the one before
 * it, and the sea sits ten above Terrain_0, so Terrain_20 draws first and the sea draws last.
 */
using UnityEngine;

public static class RenderQueue
{
	/// <summary>
	/// Returned for DEFAULT and for any layer that the switch does not handle.
	/// </summary>
	public const int UNITY_DEFAULT = -1;
	public const int UNITY_BACKGROUND = 1000;
	public const int UNITY_GEMOETRY = 1000;
	public const int UNITY_TRANSPARENT = 1000;
	public const int UNITY_OVERLAY = 1000;
	
	// Add +10 to all existing render queues
    public enum LAYER
    {
		DEFAULT		= 0,
		Terrain_20	= 1,
		Terrain_19	= 2,
		Terrain_18	= 3,
		Terrain_17	= 4,
		Terrain_16	= 5,
		Terrain_15	= 6,
		Terrain_14	= 7,		
		Terrain_13	= 8,
		Terrain_12	= 9,
		Terrain_11	= 10,
		Terrain_10	= 11,		
		Terrain_9	= 12,
		Terrain_8	= 13,
        Terrain_7	= 14,
		Terrain_6	= 15,
		Terrain_5	= 16,		
		Terrain_4	= 17,
		Terrain_3	= 18,
		Terrain_2	= 19,
        Terrain_1	= 20,
		Terrain_0	= 21,
		Sea			= 22,
		
        /// <summary>
        /// NUM_LAYERS equals 23, the count of real layers; it has no case of its own and falls to
        /// the default branch.
        /// </summary>
        NUM_LAYERS
    }
	
	/// <summary>
	/// Each terrain case recurses one step toward Terrain_20 and adds 10: Terrain_20 = 1010,
	/// Terrain_19 = 1020, Terrain_0 = 1210 and Sea = 1220. The deepest chain is 22 calls.
	/// </summary>
	public static int LayerLookup( LAYER layer )
	{
		switch( layer )
		{
			case LAYER.DEFAULT:
				return UNITY_DEFAULT;
			case LAYER.Terrain_20:
				return UNITY_BACKGROUND + 10;
			case LAYER.Terrain_19:
				return LayerLookup( LAYER.Terrain_20 ) + 10;
			case LAYER.Terrain_18:
				return LayerLookup( LAYER.Terrain_19 ) + 10;
			case LAYER.Terrain_17:
				return LayerLookup( LAYER.Terrain_18 ) + 10;
			case LAYER.Terrain_16:
				return LayerLookup( LAYER.Terrain_17 ) + 10;
			case LAYER.Terrain_15:
				return LayerLookup( LAYER.Terrain_16 ) + 10;
			case LAYER.Terrain_14:
				return LayerLookup( LAYER.Terrain_15 ) + 10;
			case LAYER.Terrain_13:
				return LayerLookup( LAYER.Terrain_14 ) + 10;
			case LAYER.Terrain_12:
				return LayerLookup( LAYER.Terrain_13 ) + 10;
			case LAYER.Terrain_11:
				return LayerLookup( LAYER.Terrain_12 ) + 10;
			case LAYER.Terrain_10:
				return LayerLookup( LAYER.Terrain_11 ) + 10;
			case LAYER.Terrain_9:
				return LayerLookup( LAYER.Terrain_10 ) + 10;
			case LAYER.Terrain_8:
				return LayerLookup( LAYER.Terrain_9 ) + 10;
			case LAYER.Terrain_7:
				return LayerLookup( LAYER.Terrain_8 ) + 10;
			case LAYER.Terrain_6:
				return LayerLookup( LAYER.Terrain_7 ) + 10;
			case LAYER.Terrain_5:
				return LayerLookup( LAYER.Terrain_6 ) + 10;
			case LAYER.Terrain_4:
				return LayerLookup( LAYER.Terrain_5 ) + 10;
			case LAYER.Terrain_3:
				return LayerLookup( LAYER.Terrain_4 ) + 10;
			case LAYER.Terrain_2:
				return LayerLookup( LAYER.Terrain_3 ) + 10;
			case LAYER.Terrain_1:
				return LayerLookup( LAYER.Terrain_2 ) + 10;
			case LAYER.Terrain_0:
				return LayerLookup( LAYER.Terrain_1 ) + 10;
			case LAYER.Sea:
				return LayerLookup( LAYER.Terrain_0 ) + 10;
			default:
				// Reached by NUM_LAYERS or by any integer cast to LAYER outside the listed values.
				Debug.LogWarning( "Unknown render layer " + layer );
				return UNITY_DEFAULT;
		}
	}
}
