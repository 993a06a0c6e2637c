// Stand-in for the Unity engine (immediate-mode GUI). Unity hosts the framework and is not rebuilt
// here: this holds only what src/, the example and the tests call. Instead of rendering, each call
// records what it draws in Engine.DrawList, at its absolute rectangle after groups and scroll views.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Drawn
	{
		public string kind;
		public Rect rect;
		public string text;
		public string style;
		public string texture;
		public float alpha;
		public float rotation;

		public override string ToString()
		{
			return kind + " \"" + text + "\" [" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + "] style=" + style +
				(texture == null ? "" : " texture=" + texture) + " alpha=" + alpha + (rotation == 0 ? "" : " rotation=" + rotation);
		}
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class GUIStyleState
	{
		public Texture2D background;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public Font font;
		public FontStyle fontStyle;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			normal.background = other.normal.background;
			hover.background = other.hover.background;
			active.background = other.active.background;
			font = other.font;
			fontStyle = other.fontStyle;
		}

		// A style name converts to the current skin's style of that name.
		public static implicit operator GUIStyle(string name)
		{
			// A name missing from the skin gives a new empty style of that name here, while Unity
			// warns that it cannot find the style.
			return GUI.skin.GetStyle(name);
		}
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle button = new GUIStyle { name = "button" };
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle[] customStyles = new GUIStyle[0];

		internal GUIStyle GetStyle(string name)
		{
			name = name ?? "";
			GUIStyle found = new[] { button, label }.Concat(customStyles).FirstOrDefault(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));
			return found ?? new GUIStyle { name = name };
		}
	}

	public static class GUI
	{
		static GUISkin defaultSkin;
		static GUISkin _skin;
		static Stack<Vector2> offsets = new Stack<Vector2>();
		static string nextControlName = "";
		static string focusedControl = "";
		internal static float rotation;

		public static Color color = Color.white;

		public static GUISkin skin
		{
			get { return _skin; }
			set { _skin = value ?? defaultSkin; }
		}

		internal static void Reset()
		{
			defaultSkin = new GUISkin { name = "default" };
			_skin = defaultSkin;
			color = Color.white;
			focusedControl = "";
			BeginFrame();
		}

		internal static void BeginFrame()
		{
			offsets.Clear();
			nextControlName = "";
			rotation = 0;
		}

		static Rect Absolute(Rect rect)
		{
			Vector2 offset = offsets.Count > 0 ? offsets.Peek() : Vector2.zero;
			return new Rect(rect.x + offset.x, rect.y + offset.y, rect.width, rect.height);
		}

		static Rect Record(string kind, Rect rect, string text, GUIStyle style, Texture texture)
		{
			Rect absolute = Absolute(rect);
			Texture shown = texture ?? (style == null ? null : style.normal.background);
			Engine.DrawList.Add(new Drawn
			{
				kind = kind, rect = absolute, text = text, style = style == null ? "" : style.name,
				texture = shown == null ? null : shown.name, alpha = color.a, rotation = rotation
			});
			return absolute;
		}

		// True when the host clicked inside the rectangle this frame; the click is used up.
		static bool TakeClick(Rect absolute)
		{
			if (!Input.clicked || !absolute.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y))) return false;
			Input.clicked = false;
			return true;
		}

		static string TakeControlName()
		{
			string name = nextControlName;
			nextControlName = "";
			return name;
		}

		public static void SetNextControlName(string name) { nextControlName = name ?? ""; }
		public static string GetNameOfFocusedControl() { return focusedControl; }

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			TakeControlName();
			return TakeClick(Record("Button", position, text, style, null));
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			TakeControlName();
			Record("Label", position, text, style, null);
		}

		// A click inside focuses the field, and typed text goes to the focused field.
		public static string TextField(Rect position, string text, GUIStyle style)
		{
			string name = TakeControlName();
			if (TakeClick(Absolute(position))) focusedControl = name;
			if (focusedControl.Length > 0 && focusedControl == name)
			{
				text += Input.typed;
				Input.typed = "";
			}
			Record("TextField", position, text, style, null);
			return text;
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			Record("Texture", position, "", null, image);
		}

		/// <summary>
		/// Only the offset is pushed: what is drawn inside is not clipped to the group's rectangle,
		/// as it is in Unity.
		/// </summary>
		public static void BeginGroup(Rect position)
		{
			offsets.Push(Absolute(position).position);
		}

		public static void BeginGroup(Rect position, GUIStyle style)
		{
			BeginGroup(position, "", style);
		}

		public static void BeginGroup(Rect position, string text, GUIStyle style)
		{
			offsets.Push(Record("Group", position, text, style, null).position);
		}

		public static void EndGroup() { offsets.Pop(); }

		/// <summary>
		/// The scroll position is returned unchanged and viewRect and the two flags are ignored;
		/// Unity returns the position as the user scrolled it and clips the contents.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			Rect absolute = Record("ScrollView", position, "", null, null);
			offsets.Push(new Vector2(absolute.x - scrollPosition.x, absolute.y - scrollPosition.y));
			return scrollPosition;
		}

		public static void EndScrollView() { offsets.Pop(); }

		/// <summary>
		/// The value is returned as given and size, topValue and bottomValue are ignored, while
		/// Unity's scrollbar returns the value the user dragged it to.
		/// </summary>
		public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue)
		{
			Record("VerticalScrollbar", position, value.ToString(), null, null);
			return value;
		}

		static GUI() { Reset(); }
	}

	public static class GUIUtility
	{
		// Only the angle is kept; it is recorded with what is drawn while it holds.
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			GUI.rotation += angle;
		}
	}
}
