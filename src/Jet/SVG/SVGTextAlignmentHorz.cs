namespace Jet.SVG
{
	/// <summary>
	/// Values match bits 8-9 of a packed .aeb text entity.
	/// </summary>
	public enum SVGTextAlignmentHorz
	{
		SVGTextAlignmentHorz_Left,
		SVGTextAlignmentHorz_Centre,
		SVGTextAlignmentHorz_Right
	}
}
