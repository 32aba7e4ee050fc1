// Stand-in for the Unity engine (UnityEngine), not Unity's code: only the members that the scripts and
// examples/Scene call. The scene is the list of GameObjects; an inactive one is not found, hit or updated,
// and a prefab asset is an object taken out of the list. The camera looks straight down on the board: screen
// point (x, y) is world (x, z), and a collider covers the unit square around its position.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static T FindObjectOfType<T>()
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>()
        {
            return GameObject.All.Where(g => g.activeSelf)
                .SelectMany(g => g.Components.Prepend<Object>(g)).OfType<T>().ToArray();
        }

        // A copy of the prefab under the parent, active as it is, with copies of its components and their fields.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.parent = parent;
            foreach (Component component in original.Components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.Components.Add(clone);
            }
            return copy;
        }

        /// <summary>
        /// Unity destroys at the end of the frame and removes a Component passed to it; this stub
        /// takes a GameObject out at once and ignores a Component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.SetActive(false);
                GameObject.All.Remove(gameObject);
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        public string tag;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            All.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T component = t.gameObject.GetComponent<T>();
                if (component != null) { return component; }
            }
            return default;
        }

        // Calls the method of that name, public or private, on each of the components.
        public void SendMessage(string methodName)
        {
            // A component with no such method is skipped silently, whereas Unity by default logs
            // an error when a message has no receiver.
            foreach (Component component in Components.ToList())
            {
                component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(component, null);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 position;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        public Material material;
    }

    public class Collider : Component { }

    public class Camera : Component
    {
        /// <summary>
        /// Any camera counts here, whereas Unity's Camera.main returns only a camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        public Ray ScreenPointToRay(Vector2 position)
        {
            return new Ray { origin = new Vector3(position.x, transform.position.y, position.y) };
        }
    }

    // Straight down from its origin.
    public struct Ray
    {
        public Vector3 origin;
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        // Hits the active collider under the ray that is nearest the camera: a piece before its square.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit
            {
                collider = Object.FindObjectsOfType<Collider>()
                    .Where(c => Math.Abs(c.transform.position.x - ray.origin.x) <= 0.5f && Math.Abs(c.transform.position.z - ray.origin.z) <= 0.5f)
                    .OrderByDescending(c => c.transform.position.y).FirstOrDefault()
            };
            return hitInfo.collider != null;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }

    public class HideInInspector : Attribute { }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Performed }

    public class InputAction
    {
        public struct CallbackContext
        {
            public InputActionPhase phase;
        }
    }

    public class Mouse
    {
        public static readonly Mouse current = new Mouse();
        public readonly Vector2Control position = new Vector2Control();
    }

    // The host sets the pointer's screen point.
    public class Vector2Control
    {
        public Vector2 Value;

        public Vector2 ReadValue()
        {
            return Value;
        }
    }
}
