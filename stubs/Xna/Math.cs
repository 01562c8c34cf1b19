// Stand-in for XNA Game Studio 3.1 and the Xbox 360: the math types the game calls, in XNA's
// conventions (row vectors, right-handed), handing on to System.Numerics for the work.
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static Vector2 Zero { get { return new Vector2(); } }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vector3(Vector2 v, float z) : this(v.X, v.Y, z) { }
        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 UnitX { get { return new Vector3(1, 0, 0); } }
        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }
        public static Vector3 UnitZ { get { return new Vector3(0, 0, 1); } }

        internal SN.Vector3 N { get { return new SN.Vector3(X, Y, Z); } }
        internal static Vector3 From(SN.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }

        public float Length() { return N.Length(); }
        /// <summary>As in XNA, a zero vector gives NaN components.</summary>
        public void Normalize() { this = this * (1 / Length()); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return From(SN.Vector3.Cross(a.N, b.N)); }
        public static float Dot(Vector3 a, Vector3 b) { return SN.Vector3.Dot(a.N, b.N); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return From(a.N + b.N); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return From(a.N - b.N); }
        public static Vector3 operator -(Vector3 a) { return From(-a.N); }
        public static Vector3 operator *(Vector3 a, float s) { return From(a.N * s); }
    }

    /// <summary>4x4 matrix; default(Matrix) is all zeros. Reads and writes as 16 numbers in XML.</summary>
    public struct Matrix : IXmlSerializable
    {
        /// <summary>
        /// The sixteen elements stay private here, while XNA's Matrix exposes them as public fields
        /// M11 to M44.
        /// </summary>
        SN.Matrix4x4 m;
        Matrix(SN.Matrix4x4 m) { this.m = m; }

        public static Matrix Identity { get { return new Matrix(SN.Matrix4x4.Identity); } }

        public Vector3 Translation
        {
            get { return Vector3.From(m.Translation); }
            set { m.Translation = value.N; }
        }
        /// <summary>
        /// Up, Forward and Left can only be written here, while XNA's Matrix can also read each of
        /// them back from the same row.
        /// </summary>
        public Vector3 Up { set { m.M21 = value.X; m.M22 = value.Y; m.M23 = value.Z; } }
        public Vector3 Forward { set { m.M31 = -value.X; m.M32 = -value.Y; m.M33 = -value.Z; } }
        public Vector3 Left { set { m.M11 = -value.X; m.M12 = -value.Y; m.M13 = -value.Z; } }

        public static Matrix CreateRotationX(float r) { return new Matrix(SN.Matrix4x4.CreateRotationX(r)); }
        public static Matrix CreateRotationY(float r) { return new Matrix(SN.Matrix4x4.CreateRotationY(r)); }
        public static Matrix CreateRotationZ(float r) { return new Matrix(SN.Matrix4x4.CreateRotationZ(r)); }
        public static Matrix CreateScale(float s) { return new Matrix(SN.Matrix4x4.CreateScale(s)); }
        public static Matrix CreateTranslation(Vector3 v) { return new Matrix(SN.Matrix4x4.CreateTranslation(v.N)); }
        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return new Matrix(SN.Matrix4x4.CreateFromAxisAngle(axis.N, angle));
        }
        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up)
        {
            return new Matrix(SN.Matrix4x4.CreateLookAt(position.N, target.N, up.N));
        }
        public static Matrix CreatePerspectiveFieldOfView(float fov, float aspect, float near, float far)
        {
            return new Matrix(SN.Matrix4x4.CreatePerspectiveFieldOfView(fov, aspect, near, far));
        }
        public static Matrix Invert(Matrix a)
        {
            SN.Matrix4x4 r;
            SN.Matrix4x4.Invert(a.m, out r);
            return new Matrix(r);
        }
        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.m * b.m); }

        XmlSchema IXmlSerializable.GetSchema() { return null; }
        void IXmlSerializable.ReadXml(XmlReader reader) { this = Parse(reader.ReadElementContentAsString()); }
        internal static Matrix Parse(string text)
        {
            float[] v = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Matrix(new SN.Matrix4x4(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7],
                v[8], v[9], v[10], v[11], v[12], v[13], v[14], v[15]));
        }
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            float[] v = { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 };
            writer.WriteString(string.Join(" ", v.Select(f => f.ToString("R", CultureInfo.InvariantCulture))));
        }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;
        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }
        public bool Intersects(BoundingSphere other)
        {
            float reach = Radius + other.Radius;
            Vector3 d = Center - other.Center;
            return Vector3.Dot(d, d) <= reach * reach;
        }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }

    public struct Color
    {
        public byte R, G, B, A;
        public Color(byte r, byte g, byte b) { R = r; G = g; B = b; A = 255; }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
    }
}
