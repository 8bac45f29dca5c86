/*
 * Extension conversions between Unity Color, hex strings and the FixColor3/FixColor4 types, plus a
 * clamp that keeps RGB channels off their extreme byte values.
 */
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix {
public static class ColorHelper
{
    public static Color ToUnityColor( this Color c ) => new Color( c.r, c.g, c.b, c.a );

    public static string ToHtmlStringRGB( this Color c ) => ColorUtility.ToHtmlStringRGB( c );

    public static string ToHtmlStringRGBA( this Color c ) => ColorUtility.ToHtmlStringRGBA( c );

    /// <summary>
    /// The three-argument Color constructor gives alpha 1.
    /// </summary>
    public static Color ToColor( this FixColor3 f3 ) => new Color( f3.R.ToFloat(), f3.G.ToFloat(), f3.B.ToFloat() );

    /// <summary>
    /// Converts to 8-bit channels and moves 0 to 1 and 255 to 254 on red, green and blue, leaving
    /// alpha unchanged; for example (0, 128, 255) becomes (1, 128, 254).
    /// </summary>
    public static Color ClampColorBounds( this Color c )
    {
        Color32 c32 = c;
        byte newR = ClampByteBounds( c32.r );
        byte newG = ClampByteBounds( c32.g );
        byte newB = ClampByteBounds( c32.b );

        return new Color32( newR, newG, newB, c32.a );
    }

    private static byte ClampByteBounds( byte b )
    {
        if ( b == 0 )
            return 1;

        if ( b == 0xff )
            return 0xfe;

        return b;
    }

    public static FixColor3 ToFixColor3( this Color c ) => new FixColor3( c.r, c.g, c.b );

    public static Color ToColor( this FixColor4 f4 ) => new Color( f4.R.ToFloat(), f4.G.ToFloat(), f4.B.ToFloat(), f4.A.ToFloat() );

    public static FixColor4 ToFixColor4( this Color c ) => new FixColor4( c.r, c.g, c.b, c.a );
}

}
