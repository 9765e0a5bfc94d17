/*
 * Builds a six-digit uppercase hex string, with no leading #, from a colour's red, green and blue
 * channels, ignoring alpha.
 */
using UnityEngine;


namespace Velnotia.Notifications {
	public class ColorUtils {
		private static string GetHex(int num) {
			var chars = "0123456789ABCDEF";

			var string1 = string.Empty + chars[num];


			return string1;
		}

		public static string ToHtmlStringRGB(Color color) {

			float r = color.r * 255;
			float g = color.g * 255;
			float b = color.b* 255;
			// Each channel is scaled to 0–255, truncated, then split into high and low hex digits;
			// for example, r = 0.5 gives 127.5, which is truncated to 127, giving 7 and F.
			string val1 = GetHex((int)Mathf.Floor((int)r/16));
			string val2 = GetHex((int)Mathf.Round((int)r%16));
			string val3 = GetHex((int)Mathf.Floor((int)g / 16));
			string val4 = GetHex((int)Mathf.Round((int)g % 16));
			string val5 = GetHex((int)Mathf.Floor((int)b / 16));
			string val6 = GetHex((int)Mathf.Round((int)b % 16));
			string res = val1+val2+val3+val4+val5+val6;
			return res;
		}

	}
}
