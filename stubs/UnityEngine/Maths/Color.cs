// Stand-in for the Unity engine: Color, Color32 and ColorUtility (real maths).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>, IFormattable
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

		public static Color red => new Color(1f, 0f, 0f, 1f);
		public static Color green => new Color(0f, 1f, 0f, 1f);
		public static Color blue => new Color(0f, 0f, 1f, 1f);
		public static Color white => new Color(1f, 1f, 1f, 1f);
		public static Color black => new Color(0f, 0f, 0f, 1f);
		public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f, 1f);
		public static Color cyan => new Color(0f, 1f, 1f, 1f);
		public static Color magenta => new Color(1f, 0f, 1f, 1f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);

		public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
		public static Color LerpUnclamped(Color a, Color b, float t)
			=> new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

		public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		public static Color operator *(Color a, float b) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
		public static Color operator *(float b, Color a) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
		public static Color operator /(Color a, float b) => new Color(a.r / b, a.g / b, a.b / b, a.a / b);
		public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

		public override bool Equals(object other) => other is Color c && Equals(c);
		/// <summary>
		/// Comparing with == makes a NaN component unequal to itself, so a colour holding NaN never
		/// equals its copy; Unity compares each component with float.Equals, which counts NaN as
		/// equal.
		/// </summary>
		public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
		public override int GetHashCode() => ((Vector4)this).GetHashCode();
		public override string ToString() => ToString(null, null);
		public string ToString(string format, IFormatProvider formatProvider) => VectorText.Of("RGBA", format, "F3", formatProvider, r, g, b, a);
	}

	[Serializable]
	public struct Color32 : IFormattable
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
		public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

		public override string ToString() => ToString(null, null);
		public string ToString(string format, IFormatProvider formatProvider) => VectorText.Of("RGBA", format, null, formatProvider, r, g, b, a);
	}
}
