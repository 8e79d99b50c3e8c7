/*
 * Formats colours as "#RRGGBB" strings made of uppercase hex digits, with the alpha channel
 * dropped.
 */
using System.Drawing;
using System.Globalization;

namespace Aras.Client.Controls
{
	internal class WorkflowUtils
	{
		private WorkflowUtils()
		{
		}

        private static string ByteToHexString(byte b)
        {
            string hex = b.ToString("X", CultureInfo.InvariantCulture.NumberFormat);
            // A single hex digit is padded so each channel takes two places: 10 gives "0A", and
            // 255 stays "FF".
            if (hex.Length == 1)
                hex = "0" + hex;
            return hex;
        }

        internal static string ColorToString(Color color)
        {
            // For example, R=255, G=0, B=128 gives "#FF0080".
            return "#" + ByteToHexString(color.R) + ByteToHexString(color.G) + ByteToHexString(color.B);
        }
	}
}
