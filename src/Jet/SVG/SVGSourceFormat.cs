namespace Jet.SVG
{
	/// <summary>
	/// Which layout format an entity was read from: SVG markup, or the UIT layout (also used for
	/// the binary .aeb form).
	/// </summary>
	public enum SVGSourceFormat
	{
		eSVG,
		eUIT
	}
}
