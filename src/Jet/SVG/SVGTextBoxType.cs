namespace Jet.SVG
{
	/// <summary>
	/// How text uses its box: no box (aligned about the entity's origin), wrapped onto lines as
	/// wide as the box, or shrunk to fit inside the box.
	/// </summary>
	public enum SVGTextBoxType
	{
		SVGTextBox_None,
		SVGTextBox_Wrap,
		SVGTextBox_Fit
	}
}
