namespace Jet.SVG
{
	/// <summary>
	/// A named time in an animation resource, in seconds; an event marker also names the event it
	/// raises.
	/// </summary>
	public class SVGAnimationMarker
	{
		public string m_Name = string.Empty;
		public float m_Time;
		public bool m_Event;
		public string m_EventName = string.Empty;
	}
}
