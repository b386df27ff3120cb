// Stand-in for the Unity engine's value types (UnityEngine): Vector2, Vector3, Color, Rect, Mathf, Random,
// the enums SystemLanguage, RuntimePlatform, NetworkReachability and TextAnchor, UnityException and the
// inspector attributes the scripts carry.
using System;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }

		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color black { get { return new Color(0, 0, 0, 1); } }
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Rad2Deg = 360f / (PI * 2);

		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
	}

	public static class Random {
		static System.Random rng = new System.Random();

		/// <summary>min and max both inclusive.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }
		/// <summary>max exclusive; min when the range is empty.</summary>
		public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }
		public static float value { get { return (float)(rng.Next(0, 0x1000001) / (double)0x1000000); } }
	}

	public enum SystemLanguage {
		English = 10, French = 14, Japanese = 22
	}

	public enum RuntimePlatform {
		OSXEditor = 0, OSXPlayer = 1, OSXWebPlayer = 3, WindowsWebPlayer = 5, IPhonePlayer = 8, Android = 11
	}

	public enum NetworkReachability {
		NotReachable, ReachableViaLocalAreaNetwork
	}

	public enum TextAnchor {
		UpperLeft
	}

	public class UnityException : Exception {
		public UnityException(string message) : base(message) {
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute {
		/// <summary>
		/// The header text is dropped here; Unity keeps it in the attribute's header field.
		/// </summary>
		public HeaderAttribute(string header) {
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute {
		/// <summary>
		/// min and max are dropped here; Unity keeps them in the attribute's min and max fields.
		/// </summary>
		public RangeAttribute(float min, float max) {
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TextAreaAttribute : Attribute {
		/// <summary>
		/// minLines and maxLines are dropped; Unity keeps them in the attribute's fields of those
		/// names.
		/// </summary>
		public TextAreaAttribute(int minLines, int maxLines) {
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) {
		}
	}

	/// <summary>AddComponent adds these component types first (read by Core).</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute {
		public Type m_Type0;

		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
