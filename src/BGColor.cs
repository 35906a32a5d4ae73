using System.Globalization;
using UnityEngine;

/// <summary>
/// Turns hex colour strings such as "EF4E89FF" or "a00aee" into colours. Plain C#, so it is safe in
/// field initializers and constructors.
/// </summary>
public class BGColor
{
    /// <summary>
    /// Six digits (RRGGBB) give an opaque colour, eight (RRGGBBAA) take alpha from the string. A
    /// leading '#' is skipped. Anything else gives white, so one bad data record does not throw.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        byte r, g, b, a;
        if (!TryParse(hex, out r, out g, out b, out a))
        {
            return Color.white;
        }
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    /// <summary>
    /// Same as HexToColor(hex), but alpha (0 to 255) replaces the string's alpha, e.g. 125 gives
    /// 0.49.
    /// </summary>
    public static Color HexToColor(string hex, int alpha)
    {
        Color color = HexToColor(hex);
        color.a = alpha / 255f;
        return color;
    }

    private static bool TryParse(string hex, out byte r, out byte g, out byte b, out byte a)
    {
        r = g = b = a = 255;
        if (hex == null)
        {
            return false;
        }
        hex = hex.TrimStart('#');
        if (hex.Length != 6 && hex.Length != 8)
        {
            return false;
        }
        return byte.TryParse(hex.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out r)
            && byte.TryParse(hex.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out g)
            && byte.TryParse(hex.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)
            && (hex.Length == 6 || byte.TryParse(hex.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out a));
    }
}
