/*
 * Compile-time build switches; because each is const, its value is inlined wherever it is used.
 */
using UnityEngine;

public class BuildConfig 
{
	public const bool DEBUG_ENABLED 			=  true;
	public const bool PROFILING_ENABLED 		=  false;
	public const bool PROFILE_LOAD_TIMES 		=  true;
	public const bool USE_SUBMISSION_VERSION_NUMBER  = false;
	public const bool MASTER_BUILD  		=  false;
}
