// Headless stand-in for the Unity engine API: vectors, quaternions, colors, rects, Mathf and Random.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Plain value types and static helpers following Unity's formulas: vector and color
	/// arithmetic, == with a small squared-difference tolerance beside exact Equals, quaternions
	/// composed from axis angles, HSV conversion, clamped interpolation and a seedable random
	/// source.
	/// </summary>
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 one => new Vector2(1, 1);
		public static Vector2 up => new Vector2(0, 1);
		public static Vector2 right => new Vector2(1, 0);
		public float sqrMagnitude => x * x + y * y;
		public float magnitude => Mathf.Sqrt(sqrMagnitude);
		public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public bool Equals(Vector2 o) => x == o.x && y == o.y;
		public override bool Equals(object o) => o is Vector2 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"({x:F2}, {y:F2})";
	}

	public struct Vector3 : IEquatable<Vector3>
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 left => new Vector3(-1, 0, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => Mathf.Sqrt(sqrMagnitude);
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public void Set(float newX, float newY, float newZ) { x = newX; y = newY; z = newZ; }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			var d = target - current;
			float m = d.magnitude;
			return m <= maxDistanceDelta || m == 0 ? target : current + d / m * maxDistanceDelta;
		}
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public bool Equals(Vector3 o) => x == o.x && y == o.y && z == o.z;
		public override bool Equals(object o) => o is Vector3 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Vector4 : IEquatable<Vector4>
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public void Set(float newX, float newY, float newZ, float newW) { x = newX; y = newY; z = newZ; w = newW; }
		public static Vector4 Lerp(Vector4 a, Vector4 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
		}
		public bool Equals(Vector4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
		public override bool Equals(object o) => o is Vector4 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2}, {w:F2})";
	}

	public struct Vector2Int : IEquatable<Vector2Int>
	{
		public int x, y;
		public Vector2Int(int x, int y) { this.x = x; this.y = y; }
		public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
		public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);
		public bool Equals(Vector2Int o) => this == o;
		public override bool Equals(object o) => o is Vector2Int v && this == v;
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"({x}, {y})";
	}

	public struct Vector3Int : IEquatable<Vector3Int>
	{
		public int x, y, z;
		public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3Int RoundToInt(Vector3 v) => new Vector3Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
		public static implicit operator Vector3(Vector3Int v) => new Vector3(v.x, v.y, v.z);
		public static bool operator ==(Vector3Int a, Vector3Int b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator !=(Vector3Int a, Vector3Int b) => !(a == b);
		public bool Equals(Vector3Int o) => this == o;
		public override bool Equals(object o) => o is Vector3Int v && this == v;
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"({x}, {y}, {z})";
	}

	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			axis = axis.normalized;
			float h = angle * Mathf.Deg2Rad / 2, s = Mathf.Sin(h);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Mathf.Cos(h));
		}
		public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
		public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var u = new Vector3(q.x, q.y, q.z);
			var t = 2 * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}
		public static bool operator ==(Quaternion a, Quaternion b) => Mathf.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.999999f;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
		public bool Equals(Quaternion o) => x == o.x && y == o.y && z == o.z && w == o.w;
		public override bool Equals(object o) => o is Quaternion q && Equals(q);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => $"({x:F5}, {y:F5}, {z:F5}, {w:F5})";
	}

	public struct Color : IEquatable<Color>
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1) { }
		public static Color black => new Color(0, 0, 0, 1);
		public static Color white => new Color(1, 1, 1, 1);
		public static Color clear => new Color(0, 0, 0, 0);
		public static Color red => new Color(1, 0, 0, 1);
		public static Color green => new Color(0, 1, 0, 1);
		public static Color yellow => new Color(1, 0.92156863f, 0.015686275f, 1);
		public static Color magenta => new Color(1, 0, 1, 1);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
		public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
		public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);
		public static bool operator ==(Color x, Color y)
		{
			float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
			return dr * dr + dg * dg + db * db + da * da < 1e-10f;
		}
		public static bool operator !=(Color x, Color y) => !(x == y);

		public static void RGBToHSV(Color c, out float H, out float S, out float V)
		{
			if (c.b > c.g && c.b > c.r) HSV(4, c.b, c.r, c.g, out H, out S, out V);
			else if (c.g > c.r) HSV(2, c.g, c.b, c.r, out H, out S, out V);
			else HSV(0, c.r, c.g, c.b, out H, out S, out V);
		}
		static void HSV(float offset, float dominant, float c1, float c2, out float H, out float S, out float V)
		{
			V = dominant;
			if (V == 0) { S = 0; H = 0; return; }
			float diff = V - Mathf.Min(c1, c2);
			if (diff != 0) { S = diff / V; H = offset + (c1 - c2) / diff; }
			else { S = 0; H = offset + (c1 - c2); }
			H /= 6;
			if (H < 0) H += 1;
		}
		public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);
		public static Color HSVToRGB(float H, float S, float V, bool hdr)
		{
			if (S == 0) return new Color(V, V, V, 1);
			if (V == 0) return black;
			float h = H * 6; int i = (int)Mathf.Floor(h); float t = h - i;
			float p = V * (1 - S), q = V * (1 - S * t), u = V * (1 - S * (1 - t));
			Color c;
			switch (i)
			{
				case 0: case 6: c = new Color(V, u, p); break;
				case 1: c = new Color(q, V, p); break;
				case 2: c = new Color(p, V, u); break;
				case 3: c = new Color(p, q, V); break;
				case 4: c = new Color(u, p, V); break;
				default: c = new Color(V, p, q); break;
			}
			if (!hdr) { c.r = Mathf.Clamp01(c.r); c.g = Mathf.Clamp01(c.g); c.b = Mathf.Clamp01(c.b); }
			return c;
		}
		public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => HashCode.Combine(r, g, b, a);
		public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
	}

	public struct Rect : IEquatable<Rect>
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
		public static Rect zero => new Rect(0, 0, 0, 0);
		public float xMin { get => x; set { width += x - value; x = value; } }
		public float yMin { get => y; set { height += y - value; y = value; } }
		public float xMax { get => x + width; set => width = value - x; }
		public float yMax { get => y + height; set => height = value - y; }
		public Vector2 position { get => new Vector2(x, y); set { x = value.x; y = value.y; } }
		public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
		public Vector2 center => new Vector2(x + width / 2, y + height / 2);
		public Vector2 min => new Vector2(xMin, yMin);
		public Vector2 max => new Vector2(xMax, yMax);
		public static bool operator ==(Rect a, Rect b) => a.Equals(b);
		public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
		public bool Equals(Rect o) => x == o.x && y == o.y && width == o.width && height == o.height;
		public override bool Equals(object o) => o is Rect r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(x, y, width, height);
		public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
	}

	public struct RectInt : IEquatable<RectInt>
	{
		public int x, y, width, height;
		public RectInt(int xMin, int yMin, int width, int height) { x = xMin; y = yMin; this.width = width; this.height = height; }
		public bool Equals(RectInt o) => x == o.x && y == o.y && width == o.width && height == o.height;
		public override bool Equals(object o) => o is RectInt r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(x, y, width, height);
		public override string ToString() => $"(x:{x}, y:{y}, width:{width}, height:{height})";
	}

	public struct Bounds
	{
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int value) => Math.Abs(value);
		public static float Sign(float f) => f >= 0 ? 1 : -1;
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Log10(float f) => (float)Math.Log10(f);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Ceil(float f) => (float)Math.Ceiling(f);
		public static float Round(float f) => (float)Math.Round(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static int Min(params int[] values) { int m = values.Length > 0 ? values[0] : 0; foreach (var v in values) if (v < m) m = v; return m; }
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0, 1);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0, length);
		public static float DeltaAngle(float current, float target) { float d = Repeat(target - current, 360); return d > 180 ? d - 360 : d; }
		public static float MoveTowards(float current, float target, float maxDelta) =>
			Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
		public static float MoveTowardsAngle(float current, float target, float maxDelta)
		{
			float d = DeltaAngle(current, target);
			if (-maxDelta < d && d < maxDelta) return target;
			return MoveTowards(current, current + d, maxDelta);
		}
	}

	public static class Random
	{
		static System.Random rnd = new System.Random();
		/// <summary>
		/// Seeding replaces a System.Random, so a given seed produces a different sequence from the
		/// one Unity's own generator gives for that seed.
		/// </summary>
		public static void InitState(int seed) => rnd = new System.Random(seed);
		public static float value => (float)(rnd.Next(0, 16777217) / 16777216.0);
		public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? rnd.Next(minInclusive, maxExclusive) : minInclusive;
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
	}
}
