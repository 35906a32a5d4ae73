using System.Globalization;
using UnityEngine;

/// <summary>
/// Turns hex colour strings such as "EF4E89FF" or "a00aee" into colours. Plain C#, so it is safe in
/// field initializers and constructors.
/// </summary>
public class BGColor
{
    /// <summary>
    /// Six digits (RRGGBB) give an opaque colour, eight (RRGGBBAA) take alpha from the string.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        float a = hex.Length == 8 ? Channel(hex, 6) : 1f;
        return new Color(Channel(hex, 0), Channel(hex, 2), Channel(hex, 4), a);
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

    private static float Channel(string hex, int index)
    {
        return int.Parse(hex.Substring(index, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) / 255f;
    }
}
