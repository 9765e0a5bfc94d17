/*
 * Global engine settings: const flags and limits fixed at compile time, plus static fields for SVG
 * text alignment and the asset manager root path, which can change at run time.
 */
using UnityEngine;

using Debug = Jet.Debug;

namespace Jet
{
	public class EngineConfig
	{
		public const	bool	DEBUG_PARSE		= false;
		public const	bool	DEBUG_HTTP		= false;
		public const	bool	DEBUG_ANALYTICS	= false;
		public const 	bool 	DEBUG_FACEBOOK  = false;
		
		public const bool	USE_AEB_SVG = true;

		public const	bool	SVG_DEBUG_LOAD_TIMES = true;
		public const	bool	SVG_PARSE_DEBUG_LOGS = false;


		public const	bool	SVG_CLAMP_ANIMATION_DELTA = true;
		public const	float	SVG_MAX_ANIMATION_DELTA = 0.08f;

		
		public	static	bool	SVGTEXT_USE_FIXED_VERTICAL_ALIGNMENT = true;
		
		public static string ASSET_MANAGER_ROOT = "AssetManager/";

		static EngineConfig	()
		{
		}
		
		public EngineConfig ()
		{
		}

	}
}
