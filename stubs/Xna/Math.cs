// Stand-in for the XNA Framework 3.1 math types (Vector2, Vector3, Vector4, Matrix, MathHelper,
// Color, Rectangle): the members the game calls, doing the real arithmetic; Matrix hands on to
// System.Numerics.Matrix4x4, which shares XNA's row-vector, right-handed conventions.
using System;
using System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public static Vector2 Zero { get { return new Vector2(0, 0); } }

        public Vector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public float Length()
        {
            return (float)Math.Sqrt(this.X * this.X + this.Y * this.Y);
        }

        public void Normalize()
        {
            float length = this.Length();
            this.X /= length;
            this.Y /= length;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 a, float scale) { return new Vector2(a.X * scale, a.Y * scale); }
        public static Vector2 operator /(Vector2 a, float divider) { return new Vector2(a.X / divider, a.Y / divider); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
        public override int GetHashCode() { return HashCode.Combine(this.X, this.Y); }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }

        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public void Normalize()
        {
            float length = (float)Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z);
            this.X /= length;
            this.Y /= length;
            this.Z /= length;
        }

        internal System.Numerics.Vector3 ToNumerics() { return new System.Numerics.Vector3(this.X, this.Y, this.Z); }

        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
        public override int GetHashCode() { return HashCode.Combine(this.X, this.Y, this.Z); }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }
    }

    public struct Matrix
    {
        /// <summary>
        /// Holds a Matrix4x4 privately, so the M11 to M44 fields that XNA's Matrix exposes are not
        /// available here.
        /// </summary>
        private Matrix4x4 value;

        private Matrix(Matrix4x4 value)
        {
            this.value = value;
        }

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            this.value = new Matrix4x4(m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44);
        }

        public static Matrix Identity { get { return new Matrix(Matrix4x4.Identity); } }

        public static Matrix CreateScale(float scale) { return new Matrix(Matrix4x4.CreateScale(scale)); }
        public static Matrix CreateTranslation(Vector3 position) { return new Matrix(Matrix4x4.CreateTranslation(position.ToNumerics())); }
        public static Matrix CreateRotationX(float radians) { return new Matrix(Matrix4x4.CreateRotationX(radians)); }
        public static Matrix CreateRotationY(float radians) { return new Matrix(Matrix4x4.CreateRotationY(radians)); }
        public static Matrix CreateRotationZ(float radians) { return new Matrix(Matrix4x4.CreateRotationZ(radians)); }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Matrix(Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return new Matrix(Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return new Matrix(Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.value * b.value); }
    }

    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);

        public static float Min(float value1, float value2) { return Math.Min(value1, value2); }
        public static float Max(float value1, float value2) { return Math.Max(value1, value2); }
        public static float Distance(float value1, float value2) { return Math.Abs(value1 - value2); }
        public static float ToRadians(float degrees) { return degrees * Pi / 180; }

        public static float WrapAngle(float angle)
        {
            angle = (float)Math.IEEERemainder(angle, TwoPi);
            return angle <= -Pi ? angle + TwoPi : angle;
        }
    }

    public struct Color
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }

        public Color(byte r, byte g, byte b, byte a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color LightGray { get { return new Color(211, 211, 211); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color DarkOrange { get { return new Color(255, 140, 0); } }

        public Vector4 ToVector4()
        {
            return new Vector4(this.R / 255f, this.G / 255f, this.B / 255f, this.A / 255f);
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }
    }
}
