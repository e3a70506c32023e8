// Stand-in for the Unity engine (UnityEngine): not the engine, only the members that the scripts
// and the host part call. One scene held in memory, a frame loop that the host part runs, and
// PlayerPrefs kept in memory.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor,
		OSXPlayer,
		WindowsEditor,
		IPhonePlayer,
		Android,
		LinuxPlayer,
		LinuxEditor,
		tvOS,
	}

	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject gameObject in GameObject.scene.ToArray())
			{
				if (gameObject.activeInHierarchy)
				{
					T found = gameObject.GetComponent<T>();
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		public static void Destroy(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			obj.destroyed = true;

			if (obj is GameObject)
			{
				GameObject gameObject = (GameObject)obj;
				GameObject.scene.Remove(gameObject);
				foreach (Transform child in gameObject.transform.children.ToArray())
				{
					Destroy(child.gameObject);
				}
				foreach (Component component in gameObject.components.ToArray())
				{
					Destroy(component);
				}
			}

			if (obj is MonoBehaviour && ((MonoBehaviour)obj).awoken)
			{
				((MonoBehaviour)obj).Send("OnDestroy");
			}
		}

		// There is only one scene here, and it is never unloaded.
		public static void DontDestroyOnLoad(Object target)
		{
		}

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null || x.destroyed;
			bool yNull = (object)y == null || y.destroyed;
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			if (!gameObject.activeInHierarchy)
			{
				return default(T);
			}
			T found = gameObject.GetComponent<T>();
			if (found != null)
			{
				return found;
			}
			foreach (Transform child in transform.children)
			{
				found = child.GetComponentInChildren<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		// Calls a message method (Awake, Start, Update, OnDestroy) that the script declares, at
		// any access level, as the engine does.
		internal void Send(string message)
		{
			for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public
					| BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null)
				{
					try
					{
						method.Invoke(this, null);
					}
					catch (TargetInvocationException e)
					{
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
					return;
				}
			}
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		private bool active = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			scene.Add(this);
		}

		public Transform transform { get; private set; }

		public bool activeSelf
		{
			get { return active; }
		}

		internal bool activeInHierarchy
		{
			get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public static GameObject Find(string name)
		{
			return scene.Find(gameObject => gameObject.name == name && gameObject.activeInHierarchy);
		}

		// Awake runs at once on an active object, and on an inactive one when it is activated.
		public T AddComponent<T>() where T : Component
		{
			T component = (T)Activator.CreateInstance(typeof(T));
			component.gameObject = this;
			components.Add(component);
			if (activeInHierarchy)
			{
				Awaken(component);
			}
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components)
			{
				if (component is T && component != null)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public void SetActive(bool value)
		{
			active = value;
			if (activeInHierarchy)
			{
				AwakenAll();
			}
		}

		private void AwakenAll()
		{
			foreach (Component component in components.ToArray())
			{
				Awaken(component);
			}
			foreach (Transform child in transform.children.ToArray())
			{
				if (child.gameObject.activeInHierarchy)
				{
					child.gameObject.AwakenAll();
				}
			}
		}

		private static void Awaken(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null && !behaviour.awoken)
			{
				behaviour.awoken = true;
				behaviour.Send("Awake");
			}
		}
	}

	public class Transform : Component
	{
		private Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return _parent; }
			set
			{
				if (_parent != null)
				{
					_parent.children.Remove(this);
				}
				_parent = value;
				if (value != null)
				{
					value.children.Add(this);
				}
			}
		}

		// Finds a child by a path of names, such as "Popup/Text".
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string name in path.Split('/'))
			{
				current = current.children.Find(child => child != null && child.name == name);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}
	}

	/// <summary>
	/// Not part of Unity's API: the host part runs the engine's loop with it. Each frame adds its
	/// length times the time scale to the game time and to the level time, answers what the
	/// services left for the next frame, runs Start once for new scripts and then Update on every
	/// active one.
	/// </summary>
	public static class EngineLoop
	{
		private static List<Action> nextFrame = new List<Action>();

		public static void RunFrame(float deltaTime = 0.02f)
		{
			Time.time += deltaTime * Time.timeScale;
			Time.timeSinceLevelLoad += deltaTime * Time.timeScale;

			List<Action> due = nextFrame;
			nextFrame = new List<Action>();
			foreach (Action action in due)
			{
				action();
			}

			foreach (MonoBehaviour behaviour in ActiveBehaviours())
			{
				if (!behaviour.started)
				{
					behaviour.started = true;
					behaviour.Send("Start");
				}
			}
			foreach (MonoBehaviour behaviour in ActiveBehaviours())
			{
				behaviour.Send("Update");
			}
		}

		internal static void NextFrame(Action action)
		{
			nextFrame.Add(action);
		}

		private static List<MonoBehaviour> ActiveBehaviours()
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject gameObject in GameObject.scene.ToArray())
			{
				foreach (Component component in gameObject.components.ToArray())
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (behaviour != null && behaviour.awoken && gameObject.activeInHierarchy)
					{
						behaviours.Add(behaviour);
					}
				}
			}
			return behaviours;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public static class Application
	{
		// The host part sets the platform that it plays.
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

		// There are no build settings here to give a bundle identifier.
		public static string identifier
		{
			get { return string.Empty; }
		}
	}

	public static class Time
	{
		public static float timeScale { get; set; } = 1f;

		public static float time { get; internal set; }

		public static float timeSinceLevelLoad { get; internal set; }
	}

	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static void SetString(string key, string value)
		{
			prefs[key] = value;
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return prefs.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			prefs[key] = value;
		}

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return prefs.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}
	}
}
