// A plain stand-in for Unity's engine (UnityEngine), not Unity: only the members that src/, the
// example and the tests call, each doing what Unity's does in its plainest form. The host that
// runs the frames is the example, or a test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }
		
		/// <summary>
		/// As in Unity, an object used as a condition is false when it is null.
		/// </summary>
		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null);
		}
		
		/// <summary>
		/// Clones the original's GameObject (its name, tag and scale) as a new root at position and
		/// rotation. Given a Transform, returns the clone's Transform.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject;
			if (source == null)
			{
				source = ((Component) original).gameObject;
			}
			GameObject clone = new GameObject(source.name + "(Clone)");
			clone.tag = source.tag;
			clone.transform.localScale = source.transform.localScale;
			clone.transform.localPosition = position;
			clone.transform.localRotation = rotation;
			if (original is Transform)
			{
				return clone.transform;
			}
			return clone;
		}
		
		/// <summary>
		/// Takes the GameObject, with its children, out of the scene.
		/// </summary>
		public static void DestroyImmediate(Object obj)
		{
			((GameObject) obj).transform.parent = null;
		}
	}
	
	public class GameObject : Object
	{
		public string tag = "Untagged";
		private Transform ownTransform;
		
		public GameObject() : this("New Game Object")
		{
		}
		
		public GameObject(string name)
		{
			this.name = name;
			ownTransform = new Transform();
			ownTransform.gameObject = this;
		}
		
		public Transform transform
		{
			get { return ownTransform; }
		}
		
		/// <summary>
		/// Like Unity's serializer, fills each null public field whose type is a [Serializable] class
		/// with a new instance, and each null one-dimensional array field with an empty array.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			foreach (FieldInfo field in typeof(T).GetFields())
			{
				if (field.GetValue(component) != null)
				{
					continue;
				}
				if (field.FieldType.IsClass && field.FieldType.IsDefined(typeof(SerializableAttribute), false))
				{
					field.SetValue(component, Activator.CreateInstance(field.FieldType));
				}
				else if (field.FieldType.IsArray && field.FieldType.GetArrayRank() == 1)
				{
					field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
				}
			}
			return component;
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
	}
	
	public class Transform : Component, IEnumerable
	{
		private Transform parentTransform;
		private List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		
		internal Transform()
		{
		}
		
		/// <summary>
		/// Setting it moves this transform into the new parent's children; local values stay.
		/// </summary>
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
			}
		}
		
		/// <summary>
		/// The stand-in neither turns nor scales children: a child's position is its parent's plus
		/// its own local position.
		/// </summary>
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
		}
		
		/// <summary>
		/// A direct child by name, else null.
		/// </summary>
		public Transform Find(string n)
		{
			foreach (Transform child in children)
			{
				if (child.name == n)
				{
					return child;
				}
			}
			return null;
		}
		
		public Transform FindChild(string n)
		{
			return Find(n);
		}
		
		public void Rotate(Vector3 eulers)
		{
			localRotation = localRotation * Quaternion.Euler(eulers);
		}
		
		public IEnumerator GetEnumerator()
		{
			return children.GetEnumerator();
		}
	}
	
	public class MonoBehaviour : Component
	{
		private List<IEnumerator> coroutines = new List<IEnumerator>();
		
		/// <summary>
		/// Runs the routine to its first yield at once and keeps the rest for the following frames.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			if (routine.MoveNext())
			{
				coroutines.Add(routine);
			}
		}
		
		/// <summary>
		/// Stand-in only: the host's frame loop calls this once a frame to resume each running
		/// coroutine once. Returns whether any coroutine still runs.
		/// </summary>
		public bool ResumeCoroutines()
		{
			foreach (IEnumerator routine in coroutines.ToArray())
			{
				if (!routine.MoveNext())
				{
					coroutines.Remove(routine);
				}
			}
			return coroutines.Count > 0;
		}
		
		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
	
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}
	
	public static class Application
	{
		/// <summary>
		/// False in edit mode; the host sets it when it plays.
		/// </summary>
		public static bool isPlaying { get; set; }
	}
	
	public static class Random
	{
		private static System.Random generator = new System.Random();
		
		/// <summary>
		/// From min up to, not including, max; min when max is not above it.
		/// </summary>
		public static int Range(int min, int max)
		{
			return max <= min ? min : generator.Next(min, max);
		}
	}
}
