/*
 * Wraps Unity's logging with a "[jet]" prefix and adds soft assertions and error reports that only
 * log.
 */
namespace Jet
{
	public class Debug
	{
		public const bool c_ProfileProcessTraversal = false;

		public const bool c_ProfileSVGInternals = false;

		/// <summary>
		/// Only this variant appends a newline to the message.
		/// </summary>
		public static void Log(string log)
		{
			UnityEngine.Debug.Log("[jet] " + log + "\n");
		}

		public static void LogError(string log)
		{
			UnityEngine.Debug.LogError("[jet] " + log);
		}

		public static void LogWarning(string log)
		{
			UnityEngine.Debug.LogWarning("[jet] " + log);
		}

		/// <summary>
		/// Logs an error on failure but neither throws nor stops execution, so code after the call
		/// still runs.
		/// </summary>
		public static void Assert(bool condition, string message = "")
		{
			if (!condition)
			{
				LogError("ASSERT FAIL: " + message);
			}
		}

		public static void AssertWarning(bool condition, string message = "")
		{
			if (!condition)
			{
				LogWarning("ASSERT FAIL: " + message);
			}
		}

		public static void ProfilerBegin(string id)
		{
		}

		public static void ProfilerEnd()
		{
		}

		public static void ReportError(string userId, System.Exception e)
		{
			ReportError(userId, e.ToString());
		}

		/// <summary>
		/// Builds one message from the user id, the error text and the current stack trace, then
		/// sends it through LogError.
		/// </summary>
		public static void ReportError(string userId, string error)
		{
			string log = "User:" + userId + "\nE:" + error + "\n" + UnityEngine.StackTraceUtility.ExtractStackTrace();
			LogError("Error Reported:" + log);
		}
	}
}
