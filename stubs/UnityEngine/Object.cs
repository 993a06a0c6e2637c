// Stand-in for the Unity engine (UnityEngine.Object and the plain assets). Unity hosts the framework
// and is not rebuilt here: this holds only what src/, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string _name = "";

		public virtual string name { get { return _name; } set { _name = value; } }

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }

		internal virtual void OnDestroyed() { }

		public static void Destroy(Object obj) { DestroyImmediate(obj); }

		public static void DestroyImmediate(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			obj.destroyed = true;
			obj.OnDestroyed();
			Engine.objects.Remove(obj);
		}

		// Keeps the object's GameObject across level loads.
		public static void DontDestroyOnLoad(Object target)
		{
			Component component = target as Component;
			GameObject gameObject = component != null ? component.gameObject : target as GameObject;
			if (gameObject != null) gameObject.keepOnLoad = true;
		}

		// A GameObject is copied with its components and children; any other object is copied field by
		// field.
		public static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject;
			if (source == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			return Copy(source, source.name + "(Clone)", null);
		}

		// Like the engine's serializer, public array fields come out as new arrays.
		static GameObject Copy(GameObject source, string name, Transform parent)
		{
			GameObject clone = new GameObject(name);
			clone.tag = source.tag;
			clone.transform.parent = parent;
			clone.transform.localPosition = source.transform.localPosition;
			foreach (Component component in source.components.ToArray())
			{
				if (component is Transform) continue;
				Component copy = (Component)component.MemberwiseClone();
				foreach (FieldInfo field in copy.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					Array array = field.GetValue(copy) as Array;
					if (array != null) field.SetValue(copy, array.Clone());
				}
				clone.Attach(copy);
			}
			foreach (Transform child in source.transform.children.ToArray()) Copy(child.gameObject, child.name, clone.transform);
			return clone;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.objects.Where(o => type.IsInstanceOfType(o)).ToArray();
		}
	}

	public class ScriptableObject : Object { }

	public class TextAsset : Object
	{
		public string text;
		public TextAsset(string text) { this.text = text; }
	}

	public class AudioClip : Object { }
	public class Font : Object { }
	public class Material : Object { }
	public class AnimationClip : Object { }

	public class Mesh : Object
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public Vector2[] uv2;
		public int[] triangles;
	}

	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
		public TextureWrapMode wrapMode;
		Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
		public void Apply() { }
	}

	// Plays on the stand-in clock: it ends once duration seconds have passed since Play, and stays at
	// its end until Stop rewinds it.
	public class MovieTexture : Texture
	{
		public float duration = 1;
		float startTime = -1;

		public bool isPlaying
		{
			get { return startTime >= 0 && Time.realtimeSinceStartup - startTime < duration; }
		}

		public void Play()
		{
			if (startTime < 0) startTime = Time.realtimeSinceStartup;
		}

		public void Stop() { startTime = -1; }
	}
}
