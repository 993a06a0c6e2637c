// Stand-in for the Unity engine (game objects, components and behaviours). Unity hosts the framework
// and is not rebuilt here: this holds only what src/, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool keepOnLoad;
		public string tag = "Untagged";
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			Engine.objects.Add(this);
			transform = AddComponent<Transform>();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		// The Component type of that simple name in any loaded assembly, else null.
		public Component AddComponent(string className)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (type.Name == className && !type.IsAbstract && typeof(Component).IsAssignableFrom(type)) return AddComponent(type);
				}
			}
			return null;
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
			}
			Component component = (Component)Activator.CreateInstance(type);
			// Like the engine's serializer, null public strings and arrays come out empty.
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (field.GetValue(component) != null) continue;
				if (field.FieldType == typeof(string)) field.SetValue(component, "");
				else if (field.FieldType.IsArray) field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
			}
			Attach(component);
			return component;
		}

		internal void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			Engine.objects.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				behaviour.started = false;
				behaviour.routines = new List<Coroutine>();
				// Only Awake is sent here, while Unity also sends OnEnable to an enabled behaviour
				// on an active object.
				Engine.Call(behaviour, "Awake");
			}
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c));
		}

		public Component GetComponent(string type)
		{
			return components.FirstOrDefault(c => c.GetType().Name == type);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
			{
				received |= Engine.Call(behaviour, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
			}
		}

		/// <summary>
		/// Any tag is accepted and an unused one gives an empty array; Unity throws a
		/// UnityException for a tag that is not defined in the tag manager.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.objects.OfType<GameObject>().Where(g => g.tag == tag).ToArray();
		}

		internal override void OnDestroyed()
		{
			foreach (Transform child in transform.children.ToArray()) DestroyImmediate(child.gameObject);
			if (transform.parent != null) transform.parent.children.Remove(transform);
			foreach (Component component in components.ToArray()) DestroyImmediate(component);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

		internal override void OnDestroyed()
		{
			gameObject.components.Remove(this);
		}
	}

	public class Transform : Component
	{
		Transform _parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;

		/// <summary>
		/// Only the parents' positions are added here; Unity also applies their rotation and scale.
		/// </summary>
		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}

		// Like the engine, a new parent keeps the world position.
		public Transform parent
		{
			get { return _parent; }
			set
			{
				Vector3 worldPosition = position;
				if (_parent != null) _parent.children.Remove(this);
				_parent = value;
				if (value != null) value.children.Add(this);
				position = worldPosition;
			}
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public Transform FindChild(string name) { return children.FirstOrDefault(c => c.name == name); }
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal object waitFor;
		internal int stepFrame;
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
		internal List<Coroutine> routines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

		// The method of that name, private ones too.
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo method = Engine.FindMethod(GetType(), methodName, 0);
			return Engine.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine coroutine in routines)
			{
				if (coroutine.methodName == methodName) coroutine.done = true;
			}
		}
	}

	public class Camera : Component { }
	public class MeshRenderer : Component { }

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class AudioListener : Component
	{
		public static float volume = 1;
	}

	// Keeps its state and writes each play to the console, so a run shows what would be heard.
	public class AudioSource : Component
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		/// <summary>
		/// This stays true after Play until Stop, even for a clip that is not looping, while in
		/// Unity it turns false when the clip ends.
		/// </summary>
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
			Console.WriteLine("[Audio] " + name + " plays " + (clip == null ? "nothing" : clip.name) + (loop ? " looping" : "") + " at volume " + volume * AudioListener.volume);
		}

		public void Stop()
		{
			isPlaying = false;
			Console.WriteLine("[Audio] " + name + " stops");
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			Console.WriteLine("[Audio] " + name + " plays once " + clip.name + " at volume " + volume * volumeScale * AudioListener.volume);
		}
	}
}
