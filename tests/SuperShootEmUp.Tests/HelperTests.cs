/*
 * Checks the game's helper math and bitmap routines on their own, without starting the game:
 * screen angles and signed turns between them, a projection and rotation matrix, and the
 * WriteableBitmap Fade and Blit extensions. Each test builds its inputs directly and compares
 * doubles to 9 decimal places or bitmaps pixel by pixel.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
    public class HelperTests
    {
        [Fact]
        public void AnglesGrowClockwiseFromUpAndDifferencesCrossZero()
        {
            Point from = new Point(10, 10);
            // Screen y grows downward, so the point straight above (10,10) is (10,0) and gives 0;
            // the point up and to the left, (0,0), gives 315.
            Assert.Equal(0, Common.CalculateAngle(from, new Point(10, 0)), 9);
            Assert.Equal(90, Common.CalculateAngle(from, new Point(20, 10)), 9);
            Assert.Equal(180, Common.CalculateAngle(from, new Point(10, 20)), 9);
            Assert.Equal(315, Common.CalculateAngle(from, new Point(0, 0)), 9);

            // A tank turned to that angle heads at the point.
            GameVisual tank = new GameVisual("../images/tank", 1, 1);
            // The target (20,0) is up and to the right, so the tank turns to 45 degrees and its
            // forward vector (0,-1) becomes (√0.5, -√0.5).
            tank.Rotation = Common.CalculateAngle(from, new Point(20, 0));
            Point heading = tank.GetDirection(new Point(0, -1));
            Assert.Equal(Math.Sqrt(0.5), heading.X, 9);
            Assert.Equal(-Math.Sqrt(0.5), heading.Y, 9);

            // The result is the signed shortest turn from the first angle to the second: 350 to 10
            // is +20 across zero, and 280 to 90 is -190, taken as +170.
            Assert.Equal(20, Common.CalculateDifferenceBetweenAngles(350, 10), 9);
            Assert.Equal(-20, Common.CalculateDifferenceBetweenAngles(10, 350), 9);
            Assert.Equal(-45, Common.CalculateDifferenceBetweenAngles(90, 45), 9);
            Assert.Equal(-1, Common.CalculateDifferenceBetweenAngles(0, 359), 9);
            Assert.Equal(170, Common.CalculateDifferenceBetweenAngles(280, 90), 9);
        }

        [Fact]
        public void MatricesProjectAndRotatePoints()
        {
            // 90 degrees of view: at depth 10 the edge of the view is 10 to the side.
            Matrix3D projection = MatrixUtility.CreateProjection(Math.PI / 2, 1, 1, 100);
            Size screen = new Size(800, 600);

            AssertPoint(400, 300, 10, MatrixUtility.TransformTo2D(new Point3(0, 0, 10), projection, screen));
            // With a 90 degree view at depth 10 the edge is 10 to the side, so x=5 is halfway: 400
            // + 0.5 × 400 = 600; the third component keeps the depth of 10.
            AssertPoint(600, 300, 10, MatrixUtility.TransformTo2D(new Point3(5, 0, 10), projection, screen));
            // y=5 moves the point up on screen, as screen y grows downward: 300 - 0.5 × 300 = 150.
            AssertPoint(400, 150, 10, MatrixUtility.TransformTo2D(new Point3(0, 5, 10), projection, screen));

            // The near plane has depth 0, the far one 1.
            Assert.Equal(0, MatrixUtility.ApplyMatrixToVector(new Point3(0, 0, 1), projection).Z, 9);
            Assert.Equal(1, MatrixUtility.ApplyMatrixToVector(new Point3(0, 0, 100), projection).Z, 9);

            // A quarter turn about Z takes the X axis onto the Y axis.
            AssertPoint(0, 1, 0, MatrixUtility.ApplyMatrixToVector(new Point3(1, 0, 0), MatrixUtility.CreateRotationZ(Math.PI / 2)));
        }

        [Fact]
        public void FadeLowersChannelsByTheGivenAmount()
        {
            WriteableBitmap bitmap = Bitmap(2, 1, unchecked((int)0xFF804020), 0x40050505);

            bitmap.Fade(30, false);
            // Each colour channel drops by 30 and stops at zero (0x80 to 0x62, 0x05 to 0x00),
            // while alpha stays as it is when the flag is false.
            Assert.Equal(new[] { unchecked((int)0xFF622202), 0x40000000 }, bitmap.Pixels);

            bitmap.Fade(30, true);
            // With the flag true, alpha drops by 30 as well: 0xFF to 0xE1 and 0x40 to 0x22.
            Assert.Equal(new[] { unchecked((int)0xE1440400), 0x22000000 }, bitmap.Pixels);
        }

        [Fact]
        public void BlitBlendsIntoTheBitmap()
        {
            int blue = unchecked((int)0xFF0000FF);
            WriteableBitmap bitmap = Bitmap(2, 2, blue, blue, blue, blue);
            // Half-transparent red, premultiplied, and opaque green.
            WriteableBitmap source = Bitmap(2, 1, unchecked((int)0x80800000), unchecked((int)0xFF00FF00));

            bitmap.Blit(new Rect(1, 0, 1, 1), source, new Rect(0, 0, 1, 1));
            // The red source is blended over blue: blue keeps 0xFF × (255 - 0x80) / 255 = 0x7F,
            // red adds its premultiplied 0x80, and alpha ends at 0xFF.
            Assert.Equal(new[] { blue, unchecked((int)0xFF80007F), blue, blue }, bitmap.Pixels);

            // Only the part inside the bitmap is drawn, from its own place in the source.
            bitmap.Blit(new Rect(-1, 1, 2, 1), source, new Rect(0, 0, 2, 1));
            // Only x=0 of the target row lies inside, and it takes source x=1, the green pixel,
            // into pixel 2 (row 1, column 0).
            Assert.Equal(unchecked((int)0xFF00FF00), bitmap.Pixels[2]);

            int[] before = (int[])bitmap.Pixels.Clone();
            // A target rectangle wholly outside the bitmap leaves every pixel unchanged.
            bitmap.Blit(new Rect(5, 5, 2, 1), source, new Rect(0, 0, 2, 1));
            Assert.Equal(before, bitmap.Pixels);
        }

        private static void AssertPoint(double x, double y, double z, Point3 actual)
        {
            Assert.Equal(x, actual.X, 9);
            Assert.Equal(y, actual.Y, 9);
            Assert.Equal(z, actual.Z, 9);
        }

        private static WriteableBitmap Bitmap(int width, int height, params int[] pixels)
        {
            WriteableBitmap bitmap = new WriteableBitmap(width, height);
            // Pixels are laid out row by row, index y × width + x; CopyTo throws if more values
            // are given than width × height.
            pixels.CopyTo(bitmap.Pixels, 0);
            return bitmap;
        }
    }
}
