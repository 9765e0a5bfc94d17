namespace Jet.SVG
{
	/// <summary>
	/// Values match bits 10-11 of a packed .aeb text entity.
	/// </summary>
	public enum SVGTextAlignmentVert
	{
		SVGTextAlignmentVert_Top,
		SVGTextAlignmentVert_Middle,
		SVGTextAlignmentVert_Bottom
	}
}
