/*
 * Builds and applies 4x4 transforms for software 3D projection in WPF's Matrix3D layout, where
 * points are row vectors and the translation sits in OffsetX, OffsetY and OffsetZ. Rotation, scale
 * and projection matrices are combined with ApplyMatrixToMatrix, where the first argument's
 * transform is applied first. The result is then either applied to a point with a perspective
 * divide (ApplyMatrixToVector) or projected straight to screen pixels (TransformTo2D). DegToRad
 * and RadToDeg convert angles for the rotation builders, which take radians.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace SuperShootEmUp.Components
{
    public static class MatrixUtility
    {
        public static Matrix3D CreateIdentity()
        {
            return new Matrix3D
            {
                M11 = 1,
                M12 = 0,
                M13 = 0,
                M14 = 0,
                M21 = 0,
                M22 = 1,
                M23 = 0,
                M24 = 0,
                M31 = 0,
                M32 = 0,
                M33 = 1,
                M34 = 0,
                OffsetX = 0,
                OffsetY = 0,
                OffsetZ = 0,
                M44 = 1
            };
        }

        /// <summary>
        /// In row-vector form the Y axis (0,1,0) maps to (0, cos, sin), turning Y toward Z.
        /// </summary>
        public static Matrix3D CreateRotationX(double radians)
        {
            double sinRadians = Math.Sin(radians);
            double cosRadians = Math.Cos(radians);
            Matrix3D m = new Matrix3D
            {
                M11 = 1,
                M12 = 0,
                M13 = 0,
                M14 = 0,
                M21 = 0,
                M22 = cosRadians,
                M23 = sinRadians,
                M24 = 0,
                M31 = 0,
                M32 = -sinRadians,
                M33 = cosRadians,
                M34 = 0,
                OffsetX = 0,
                OffsetY = 0,
                OffsetZ = 0,
                M44 = 1
            };
            return m;
        }

        /// <summary>
        /// The Z axis (0,0,1) maps to (sin, 0, cos), turning Z toward X.
        /// </summary>
        public static Matrix3D CreateRotationY(double radians)
        {
            double sinRadians = Math.Sin(radians);
            double cosRadians = Math.Cos(radians);
            Matrix3D m = new Matrix3D
            {
                M11 = cosRadians,
                M12 = 0,
                M13 = -sinRadians,
                M14 = 0,
                M21 = 0,
                M22 = 1,
                M23 = 0,
                M24 = 0,
                M31 = sinRadians,
                M32 = 0,
                M33 = cosRadians,
                M34 = 0,
                OffsetX = 0,
                OffsetY = 0,
                OffsetZ = 0,
                M44 = 1
            };
            return m;
        }


        /// <summary>
        /// The X axis (1,0,0) maps to (cos, sin, 0), turning X toward Y.
        /// </summary>
        public static Matrix3D CreateRotationZ(double radians)
        {
            double sinRadians = Math.Sin(radians);
            double cosRadians = Math.Cos(radians);
            Matrix3D m = new Matrix3D
            {
                M11 = cosRadians,
                M12 = sinRadians,
                M13 = 0,
                M14 = 0,
                M21 = -sinRadians,
                M22 = cosRadians,
                M23 = 0,
                M24 = 0,
                M31 = 0,
                M32 = 0,
                M33 = 1,
                M34 = 0,
                OffsetX = 0,
                OffsetY = 0,
                OffsetZ = 0,
                M44 = 1
            };
            return m;
        }

        /// <summary>
        /// Scales each axis on its own; the float arguments widen to double in the matrix.
        /// </summary>
        public static Matrix3D CreateScale(float x, float y, float z)
        {
            Matrix3D m = new Matrix3D
            {
                M11 = x,
                M12 = 0,
                M13 = 0,
                M14 = 0,
                M21 = 0,
                M22 = y,
                M23 = 0,
                M24 = 0,
                M31 = 0,
                M32 = 0,
                M33 = z,
                M34 = 0,
                OffsetX = 0,
                OffsetY = 0,
                OffsetZ = 0,
                M44 = 1
            };
            return m;
        }

        /// <summary>
        /// Plain 4x4 product a times b, with the Offset row acting as row 4. For row vectors,
        /// transforming by the result equals transforming by a and then by b, so swapping the
        /// arguments changes the result.
        /// </summary>
        public static Matrix3D ApplyMatrixToMatrix(Matrix3D a, Matrix3D b)
        {
            Matrix3D result = new Matrix3D();

            result.M11 = (a.M11 * b.M11) + (a.M12 * b.M21) + (a.M13 * b.M31) + (a.M14 * b.OffsetX);
            result.M12 = (a.M11 * b.M12) + (a.M12 * b.M22) + (a.M13 * b.M32) + (a.M14 * b.OffsetY);
            result.M13 = (a.M11 * b.M13) + (a.M12 * b.M23) + (a.M13 * b.M33) + (a.M14 * b.OffsetZ);
            result.M14 = (a.M11 * b.M14) + (a.M12 * b.M24) + (a.M13 * b.M34) + (a.M14 * b.M44);

            //M21 M22 M23 M24
            result.M21 = (a.M21 * b.M11) + (a.M22 * b.M21) + (a.M23 * b.M31) + (a.M24 * b.OffsetX);
            result.M22 = (a.M21 * b.M12) + (a.M22 * b.M22) + (a.M23 * b.M32) + (a.M24 * b.OffsetY);
            result.M23 = (a.M21 * b.M13) + (a.M22 * b.M23) + (a.M23 * b.M33) + (a.M24 * b.OffsetZ);
            result.M24 = (a.M21 * b.M14) + (a.M22 * b.M24) + (a.M23 * b.M34) + (a.M24 * b.M44);

            // M31 M32 M33 M34
            result.M31 = (a.M31 * b.M11) + (a.M32 * b.M21) + (a.M33 * b.M31) + (a.M34 * b.OffsetX);
            result.M32 = (a.M31 * b.M12) + (a.M32 * b.M22) + (a.M33 * b.M32) + (a.M34 * b.OffsetY);
            result.M33 = (a.M31 * b.M13) + (a.M32 * b.M23) + (a.M33 * b.M33) + (a.M34 * b.OffsetZ);
            result.M34 = (a.M31 * b.M14) + (a.M32 * b.M24) + (a.M33 * b.M34) + (a.M34 * b.M44);

            //Offset-x Offset-y Offset-z M44
            result.OffsetX = (a.OffsetX * b.M11) + (a.OffsetY * b.M21) + (a.OffsetZ * b.M31) + (a.M44 * b.OffsetX);
            result.OffsetY = (a.OffsetX * b.M12) + (a.OffsetY * b.M22) + (a.OffsetZ * b.M32) + (a.M44 * b.OffsetY);
            result.OffsetZ = (a.OffsetX * b.M13) + (a.OffsetY * b.M23) + (a.OffsetZ * b.M33) + (a.M44 * b.OffsetZ);
            result.M44 = (a.OffsetX * b.M14) + (a.OffsetY * b.M24) + (a.OffsetZ * b.M34) + (a.M44 * b.M44);

            return result;
        }

        /// <summary>
        /// Takes a 3D vector and a matrix and returns the vector as a 3D->2D projected vector based on the verts
        /// </summary>
        public static Point3 TransformTo2D(Point3 v, Matrix3D m, Size screen)
        {
            Point3 r = new Point3();

            // Only x, y and w are needed for the screen position, so the z column is never
            // computed.
            double x = (m.M11 * v.X) + (m.M21 * v.Y) + (m.M31 * v.Z) + (m.OffsetX);
            double y = (m.M12 * v.X) + (m.M22 * v.Y) + (m.M32 * v.Z) + (m.OffsetY);
            double p = (m.M14 * v.X) + (m.M24 * v.Y) + (m.M34 * v.Z) + (m.M44);

            double px = 0;
            double py = 0;
            // When w is 0 the division is skipped and the point lands at the centre of the screen.
            if (p != 0)
            {
                px = x / p;
                py = y / p;
            }

            // Maps -1..1 to pixels with Y flipped: px = 1 gives the right edge (Width), py = 1
            // gives the top (0), and (0, 0) gives the centre.
            r.X = (1 + px) * (screen.Width * 0.5);
            r.Y = (1 - py) * (screen.Height * 0.5);
            // Z returns w, the value the coordinates were divided by, not a normalised depth.
            r.Z = p;
            return r;
        }

        /// <summary>
        /// The X and Y scales are cot(fov/2), with the X one multiplied by aspect, and fov is in
        /// radians. With M34 = 1 and M44 = 0, w becomes the input z. After the divide, z maps
        /// nearPlane to 0 and farPlane to 1: with near 1 and far 101, q is 1.01, and z = 101 gives
        /// (1.01·101 − 1.01) / 101 = 1.
        /// </summary>
        public static Matrix3D CreateProjection(double fov, double aspect, double nearPlane, double farPlane)
        {
            double x = aspect * (Math.Cos(fov * 0.5) / Math.Sin(fov * 0.5));
            double y = 1.0 * (Math.Cos(fov * 0.5) / Math.Sin(fov * 0.5));
            double q = farPlane / (farPlane - nearPlane);
            Matrix3D m = CreateIdentity();
            m.M11 = x;
            m.M22 = y;
            m.M33 = q;
            m.M34 = 1;
            m.OffsetZ = -q * nearPlane;
            m.M44 = 0;
            return m;
        }

        public static Point3 ApplyMatrixToVector(Point3 v, Matrix3D m)
        {
            // v2 keeps the input, so every output component is computed from the original values
            // and not from ones already overwritten.
            Point3 v2 = new Point3(v.X, v.Y, v.Z);

            v.X = ((v2.X * m.M11) + (v2.Y * m.M21) + (v2.Z * m.M31) + (m.OffsetX));
            v.Y = ((v2.X * m.M12) + (v2.Y * m.M22) + (v2.Z * m.M32) + (m.OffsetY));
            v.Z = ((v2.X * m.M13) + (v2.Y * m.M23) + (v2.Z * m.M33) + (m.OffsetZ));
            var p = ((v2.X * m.M14) + (v2.Y * m.M24) + (v2.Z * m.M34) + (m.M44));
            // All three components are divided by w when it is non-zero; for matrices whose last
            // column is (0,0,0,1), w is 1 and the divide changes nothing.
            if (p != 0)
            {
                v.X /= p;
                v.Y /= p;
                v.Z /= p;
            }
            return v;
        }

        public static double DegToRad(double deg)
        {
            // Multiplies by about π/180, so 180 gives roughly π.
            return deg * 0.01745329238474369;
        }

        public static double RadToDeg(double rad)
        {
            // Multiplies by about 180/π.
            return 57.29577951308232 * rad;
        }
    }
}
