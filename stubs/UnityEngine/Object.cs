// Stands in for the Unity engine: objects, components and the scene hierarchy, with no rendering.
// Written from what src/ and the player call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    public class Object
    {
        private string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Clones the original's whole GameObject: a fresh instance of each component, so field
        /// initialisers run again, with the public and [SerializeField] fields of value types,
        /// strings and Unity objects copied. References to the original's own parts point at the
        /// clone's. Returns the clone's counterpart of original.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject clone = new GameObject(source.name + "(Clone)");
            clone.SetActive(source.activeSelf);
            clone.transform.position = source.transform.position;
            clone.transform.rotation = source.transform.rotation;
            clone.transform.localScale = source.transform.localScale;

            Dictionary<Object, Object> counterparts = new Dictionary<Object, Object>();
            counterparts[source] = clone;
            counterparts[source.transform] = clone.transform;
            List<Component> sourceComponents = source.components;
            for (int i = 1; i < sourceComponents.Count; i++)
            {
                counterparts[sourceComponents[i]] = clone.Attach((Component)Activator.CreateInstance(sourceComponents[i].GetType()));
            }
            for (int i = 1; i < sourceComponents.Count; i++)
            {
                CopyFields(sourceComponents[i], (Component)counterparts[sourceComponents[i]], counterparts);
            }
            return (T)counterparts[original];
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> counterparts)
        {
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (!serialized || !(fieldType.IsValueType || fieldType == typeof(string) || typeof(Object).IsAssignableFrom(fieldType)))
                    {
                        continue;
                    }
                    object value = field.GetValue(from);
                    if (value is Object unityObject && counterparts.TryGetValue(unityObject, out Object counterpart))
                    {
                        value = counterpart;
                    }
                    field.SetValue(to, value);
                }
            }
        }

        /// <summary>
        /// Deactivates a game object and takes it off its parent; other objects hold nothing to
        /// release.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.SetActive(false);
                gameObject.transform.parent = null;
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)Attach(new T());
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        internal Component Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>() where T : class
        {
            return owner.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the coroutine to its end at once: its waits are for frames that are not drawn
        /// here. A yielded enumerator runs to its end in turn.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator inner)
                {
                    StartCoroutine(inner);
                }
            }
        }
    }

    /// <summary>
    /// Position and rotation are kept in world space; parent only links the hierarchy, so moving a
    /// parent does not carry its children.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 right
        {
            get { return rotation * new Vector3(1, 0, 0); }
        }

        public Vector3 up
        {
            get { return rotation * new Vector3(0, 1, 0); }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0, 0, 1); }
        }

        /// <summary>
        /// Turns by angle degrees about axis, taken in the object's own frame.
        /// </summary>
        public void Rotate(Vector3 axis, float angle)
        {
            rotation = rotation * Quaternion.AngleAxis(angle, axis);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : rotation * translation;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }
}
