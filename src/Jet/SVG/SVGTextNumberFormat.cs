namespace Jet.SVG
{
	/// <summary>
	/// How SVGText.SetNumber writes a number. General writes it as it is; the other three read it
	/// as a count of seconds: the two largest units from the first non-zero one ("1d 4h",
	/// "3m 20s", "45s"), clock form "h:mm:ss", or every unit from the first non-zero hour,
	/// minute or second ("1h 5m 9s").
	/// </summary>
	public enum SVGTextNumberFormat
	{
		SVGTextNumberFormat_General,
		SVGTextNumberFormat_dD_hH_mM_sS_Longest2,
		SVGTextNumberFormat_hHH_mMM_sSS,
		SVGTextNumberFormat_hHmMsS
	}
}
