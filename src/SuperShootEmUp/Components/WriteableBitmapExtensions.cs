/*
 * Pixel routines over WriteableBitmap.Pixels, where each int packs alpha, red, green and blue from
 * the high byte to the low. Fade darkens every pixel in place. The shorter Blit overloads fill in
 * a white tint, alpha blending or a destination the size of the source, and all of them end in the
 * full Blit. That method scales a source rectangle onto a destination rectangle by nearest-pixel
 * sampling and can tint it. It then combines each sample with the destination by copying, alpha
 * blending, adding or subtracting.
 */
#region Using directives

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

#endregion Using directives

namespace SuperShootEmUp.Components
{
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Multiplying by 32897 and shifting right by 23 approximates dividing by 255 (32897 / 2^23
        /// ≈ 1/255), so this computes (a·b/255)·c/255 in integers. 255·255 gives exactly 255, and
        /// the largest product, 65025 × 32897, still fits in an int.
        /// </summary>
        private static int blend(int a, int b, int c)
        {
            return (((((a * b) * 32897) >> 23) * c) * 32897) >> 23;
        }

        /// <summary>
        /// Two-value form of a·b/255, e.g. 128 and 255 give 128.
        /// </summary>
        private static int blend(byte a, byte b)
        {
            return ((a * b) * 32897 >> 23);
        }

        private static int blend(int a, int b)
        {
            return (a * b) * 32897 >> 23;
        }

        /// <summary>
        /// Lowers each colour channel by fadeAmount per call, floored at 0. Alpha fades only when
        /// fadeAlpha is true.
        /// </summary>
        public static void Fade(this WriteableBitmap bmp, int fadeAmount, bool fadeAlpha)
        {
            for (int i = 0, l = bmp.Pixels.Length; i < l; i++)
            {
                int oldColor = bmp.Pixels[i];
                // Masking with the unsigned constant widens the expression to long, so alpha comes
                // out as 0 to 255 even when the top bit is set.
                int a = (int)((oldColor & 0xff000000) >> 24);
                int r = (int)((oldColor & 0x00ff0000) >> 16);
                int g = (int)((oldColor & 0x0000ff00) >> 8);
                int b = (int)((oldColor & 0x000000ff));

                // With fadeAmount 10, a red of 5 becomes 0 and a red of 200 becomes 190.
                if (fadeAlpha)
                    a = Math.Max(0, a - fadeAmount);
                r = Math.Max(0, r - fadeAmount);
                g = Math.Max(0, g - fadeAmount);
                b = Math.Max(0, b - fadeAmount);

                bmp.Pixels[i] = (a << 24) | (r << 16) | (g << 8) | (b);
            }
        }

        public static void Blit(this WriteableBitmap bmp, Point destPosition, WriteableBitmap source, Rect sourceRect, Color color, BlendMode blendMode)
        {
            // The destination rectangle takes the source size, so both ratios in the full Blit are
            // 1 and nothing is scaled.
            var destRect = new Rect(destPosition, new Size(sourceRect.Width, sourceRect.Height));
            Blit(bmp, destRect, source, sourceRect, color, blendMode);
        }

        /// <summary>
        /// Blits the source image into the destination one using the specified source rectangle.
        /// </summary>
        /// <param name="blendMode">The blend mode.</param>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect, BlendMode blendMode)
        {
            Blit(bmp, destRect, source, sourceRect, Colors.White, blendMode);
        }

        /// <summary>
        /// Blits the source image into the destination one using the specified source rectangle.
        /// </summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            Blit(bmp, destRect, source, sourceRect, Colors.White, BlendMode.AlphaBlend);
        }

        /// <summary>
        /// Blits the source image into the destination one using the specified source rectangle.
        /// </summary>
        /// <param name="blendMode">The blend mode.</param>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect, Color color, BlendMode blendMode)
        {
            // A tint with zero alpha draws nothing, so the call returns before writing any pixel,
            // even in None mode.
            if (color.A == 0) return;
            var destWidth = (int)destRect.Width;
            var destHeight = (int)destRect.Height;

            var destWidth2 = bmp.PixelWidth;
            var destHeight2 = bmp.PixelHeight;
            var destBounds = new Rect(0, 0, destWidth2, destHeight2);
            // This clip only decides whether anything is visible at all. The loops below still
            // cover the whole destination rectangle and skip rows and columns outside the bitmap
            // one at a time.
            destBounds.Intersect(destRect);
            if (destBounds.IsEmpty)
                return; // edge case

            var sourcePixelWidth = source.PixelWidth;
            var sourcePixels = source.Pixels;
            var destPixels = bmp.Pixels;
            var sourceLength = sourcePixels.Length;
            var destLength = destPixels.Length;
            int sp = -1;

            var destX = (int)destRect.X;
            var destY = (int)destRect.Y;

            int sx;
            int sy;
            int dp;
            double fx;
            double fy;
            int sa = 0, sr = 0, sg = 0, sb = 0;
            int sc = 0;

            int da, dr, dg, db;
            int sa2;

            var colA = color.A;
            var colR = color.R;
            var colG = color.G;
            var colB = color.B;
            var hasColor = color != Colors.White;

            // Source pixels per destination pixel. A 64-wide source drawn 32 wide gives 2, so
            // every other source column is read; a 16-wide source drawn 32 wide gives 0.5, so each
            // column is used twice.
            double ratioWidth = sourceRect.Width / destRect.Width;
            double ratioHeight = sourceRect.Height / destRect.Height;
            int startX = (int)sourceRect.X;
            int startY = (int)sourceRect.Y;
            int ox = -1;
            int oy = -1;

            fy = startY;
            sy = destY;
            // fy and sy advance in the loop header, so a row skipped off the bitmap still keeps
            // the source row in step with the destination row.
            for (var y = 0; y < destHeight; fy += ratioHeight, sy++, y++)
            {
                if (sy < 0 || sy >= destHeight2)
                    continue;
                fx = startX;
                dp = destX + sy * destWidth2;
                sx = destX;
                sc = sourcePixels[0];
                for (var x = 0; x < destWidth; sx++, dp++, fx += ratioWidth, x++)
                {
                    if (sx < 0 || sx >= destWidth2)
                        continue;
                    // sample pixel
                    if (((int)fx != ox || (int)fy != oy))
                    {
                        // Nearest-pixel sample: the fractional source coordinates are truncated,
                        // e.g. fx 3.7 and fy 2.2 read column 3 of row 2.
                        sp = (int)fx + ((int)fy) * sourcePixelWidth;

                        // An index outside the source array reads as a fully transparent pixel.
                        if (sp < 0 || sp >= sourceLength)
                        {
                            sa = 0;
                            sc = 0;
                        }
                        else
                        {
                            sc = sourcePixels[sp];
                            sa = (byte)((sc >> 24) & 0xff);
                            sr = (byte)((sc >> 16) & 0xff);
                            sg = (byte)((sc >> 8) & 0xff);
                            sb = (byte)((sc) & 0xff);

                            // Tinting scales alpha by the tint alpha, and each channel by both the
                            // tint channel and the tint alpha; red 200 with tint red 128 and alpha
                            // 255 becomes 100.
                            if (hasColor && sa != 0)
                            {
                                sa = (byte)blend(sa, colA);
                                sr = blend(sr, colR, colA);
                                sg = blend(sg, colG, colA);
                                sb = blend(sb, colB, colA);
                                sc = sa << 24 | sr << 16 | sg << 8 | sb;
                            }
                        }
                    }

                    // None copies the sample as it is, transparent pixels included.
                    if (blendMode == BlendMode.None)
                    {
                        destPixels[dp] = sc;
                        continue;
                    }

                    if (sa <= 0) continue; // we have nothing to do here...

                    int destColor = destPixels[dp];
                    da = (int)((destColor & 0xff000000) >> 24);
                    // With an opaque source or an empty destination, alpha blending just copies
                    // the source; Additive and Subtractive fall through and still combine the two.
                    if (sa == 0xff || da == 0x00)
                    {
                        if (blendMode == BlendMode.Additive || blendMode == BlendMode.Subtractive) { }
                        // we have to blend...
                        else
                        {
                            destPixels[dp] = sc;
                            continue;
                        }
                    }
                    dr = (int)((destColor & 0x00ff0000) >> 16);
                    dg = (int)((destColor & 0x0000ff00) >> 8);
                    db = (int)((destColor & 0x000000ff));

                    if (blendMode == BlendMode.AlphaBlend)
                    {
                        // Source-over for premultiplied colour, as the formula assumes: each
                        // channel is source plus destination times (255 − sa)/255. With sa 128, sr
                        // 100 and an opaque destination red of 200, red becomes 100 + 99 = 199 and
                        // alpha becomes 128 + 127 = 255.
                        destColor = ((sa + blend(da, 255 - sa)) << 24) |
                            (sr + blend(dr, 255 - sa)) << 16 |
                            (sg + blend(dg, 255 - sa)) << 8 |
                            (sb + blend(db, (byte)(255 - sa)));
                    }
                    else if (blendMode == BlendMode.Additive)
                    {
                        // Alpha adds up to at most 255, and each channel sum is capped at that
                        // alpha; alphas 100 + 100 give 200, so reds 150 + 80 are capped from 230
                        // to 200.
                        sa2 = Math.Min(0xff, sa + da);
                        destColor = Math.Min(0xff, sa + da) << 24 |
                            Math.Min(sa2, sr + dr) << 16 |
                            Math.Min(sa2, sg + dg) << 8 |
                            Math.Min(sa2, sb + db);
                    }
                    else if (blendMode == BlendMode.Subtractive)
                    {
                        // Destination alpha is kept, and each channel becomes destination minus
                        // source, clamped to the range 0 through that alpha.
                        sa2 = da;
                        destColor = sa2 << 24 |
                            Math.Max(0, Math.Min(sa2, dr - sr)) << 16 |
                            Math.Max(0, Math.Min(sa2, dg - sg)) << 8 |
                            Math.Max(0, Math.Min(sa2, db - sb));
                    }
                    destPixels[dp] = destColor;
                }
            }
        }
    }

}
