// Headless stand-in for the Unity engine API: Input (keys held by the host), the Input Manager's default buttons and axes, KeyCode.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Emulates per-frame key state for a host-driven loop: the host fills next, NextFrame moves
	/// held into prev and copies next into held, and the queries read held and prev. Named keys,
	/// buttons and axes resolve through fixed tables.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
		JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
		JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
	}

	public static class Input
	{
		internal static HashSet<KeyCode> next = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), prev = new HashSet<KeyCode>();
		internal static string typed;
		static string text = "";

		static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
		{
			["Submit"] = new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.JoystickButton0 },
			["Cancel"] = new[] { KeyCode.Escape, KeyCode.JoystickButton1 },
		};
		static readonly Dictionary<string, (KeyCode neg, KeyCode pos)> axes = new Dictionary<string, (KeyCode, KeyCode)>
		{
			// Only the arrow keys drive these axes here, whereas Unity's default Horizontal and
			// Vertical also read the a/d and s/w keys and joystick axes.
			["Horizontal"] = (KeyCode.LeftArrow, KeyCode.RightArrow),
			["Vertical"] = (KeyCode.DownArrow, KeyCode.UpArrow),
		};

		static Dictionary<string, KeyCode> names;
		internal static KeyCode ToKeyCode(string name)
		{
			if (names == null)
			{
				names = new Dictionary<string, KeyCode>();
				var symbols = new Dictionary<KeyCode, string>
				{
					[KeyCode.Exclaim] = "!", [KeyCode.DoubleQuote] = "\"", [KeyCode.Hash] = "#", [KeyCode.Dollar] = "$", [KeyCode.Ampersand] = "&",
					[KeyCode.LeftParen] = "(", [KeyCode.RightParen] = ")", [KeyCode.Asterisk] = "*", [KeyCode.Plus] = "+", [KeyCode.Colon] = ":",
					[KeyCode.Less] = "<", [KeyCode.Greater] = ">", [KeyCode.Question] = "?", [KeyCode.At] = "@", [KeyCode.Caret] = "^", [KeyCode.Underscore] = "_",
					[KeyCode.Quote] = "'", [KeyCode.Comma] = ",", [KeyCode.Minus] = "-", [KeyCode.Period] = ".", [KeyCode.Slash] = "/",
					[KeyCode.Semicolon] = ";", [KeyCode.Equals] = "=", [KeyCode.LeftBracket] = "[", [KeyCode.Backslash] = "\\",
					[KeyCode.RightBracket] = "]", [KeyCode.BackQuote] = "`", [KeyCode.KeypadEnter] = "enter", [KeyCode.PageUp] = "page up",
					[KeyCode.PageDown] = "page down", [KeyCode.RightControl] = "right ctrl", [KeyCode.LeftControl] = "left ctrl", [KeyCode.CapsLock] = "caps lock",
				};
				foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
				{
					string n = k.ToString(), s;
					if (symbols.TryGetValue(k, out s)) { }
					else if (k >= KeyCode.A && k <= KeyCode.Z || k >= KeyCode.F1 && k <= KeyCode.F15) s = n.ToLowerInvariant();
					else if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) s = n.Substring(5);
					else if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) s = "[" + n.Substring(6) + "]";
					else if (n.EndsWith("Arrow")) s = n.Substring(0, n.Length - 5).ToLowerInvariant();
					else if (n.StartsWith("JoystickButton")) s = "joystick button " + n.Substring(14);
					else if (n.StartsWith("Mouse")) s = "mouse " + n.Substring(5);
					else if (n.StartsWith("Left") || n.StartsWith("Right")) s = (n.StartsWith("Left") ? "left " + n.Substring(4) : "right " + n.Substring(5)).ToLowerInvariant();
					else s = n.ToLowerInvariant();
					names[s] = k;
				}
			}
			if (name != null && names.TryGetValue(name, out var code)) return code;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		internal static void NextFrame()
		{
			prev = held;
			held = new HashSet<KeyCode>(next);
			if (typed != null) text = typed;
			else
			{
				bool shift = held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift);
				// Without host-supplied typed text, the input string is built from keys newly held
				// this frame, and shift changes only letters, unlike Unity, which reports the
				// characters the operating system produced.
				text = string.Concat(held.Where(k => !prev.Contains(k)).Select(k => Char(k, shift)));
			}
			typed = null;
		}

		static string Char(KeyCode k, bool shift)
		{
			if (k >= KeyCode.A && k <= KeyCode.Z) return shift ? ((char)(k - 32)).ToString() : ((char)k).ToString();
			if (k >= KeyCode.Space && k < KeyCode.Delete) return ((char)k).ToString();
			if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return "\n";
			return k == KeyCode.Backspace ? "\b" : "";
		}

		internal static void Reset()
		{
			next = new HashSet<KeyCode>(); held = new HashSet<KeyCode>(); prev = new HashSet<KeyCode>();
			typed = null; text = "";
		}

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !prev.Contains(key);
		public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && prev.Contains(key);
		public static bool GetKey(string name) => GetKey(ToKeyCode(name));
		public static bool GetKeyDown(string name) => GetKeyDown(ToKeyCode(name));
		public static bool GetKeyUp(string name) => GetKeyUp(ToKeyCode(name));

		static KeyCode[] Button(string name)
		{
			if (buttons.TryGetValue(name, out var keys)) return keys;
			if (axes.TryGetValue(name, out var a)) return new[] { a.neg, a.pos };
			throw new ArgumentException("Input Button " + name + " is not setup.");
		}
		public static bool GetButton(string buttonName) => Button(buttonName).Any(held.Contains);
		public static bool GetButtonDown(string buttonName) { var k = Button(buttonName); return k.Any(held.Contains) && !k.Any(prev.Contains); }
		public static bool GetButtonUp(string buttonName) { var k = Button(buttonName); return !k.Any(held.Contains) && k.Any(prev.Contains); }
		public static float GetAxisRaw(string axisName)
		{
			if (!axes.TryGetValue(axisName, out var a)) throw new ArgumentException("Input Axis " + axisName + " is not setup.");
			return (held.Contains(a.pos) ? 1 : 0) - (held.Contains(a.neg) ? 1 : 0);
		}
		/// <summary>
		/// Returns the raw -1, 0 or 1 at once, whereas Unity's GetAxis smooths keyboard input
		/// toward that value over several frames.
		/// </summary>
		public static float GetAxis(string axisName) => GetAxisRaw(axisName);

		public static bool anyKey => held.Count > 0;
		public static bool anyKeyDown => held.Any(k => !prev.Contains(k));
		public static string inputString => text;
	}
}
