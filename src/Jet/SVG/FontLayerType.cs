namespace Jet.SVG
{
	/// <summary>
	/// How a font layer is drawn: a drop shadow under the text, an outline, or the letters
	/// themselves. Layers draw in the order the font lists them.
	/// </summary>
	public enum FontLayerType
	{
		FontLayerType_Shadow,
		FontLayerType_Stroke,
		FontLayerType_Fill
	}
}
