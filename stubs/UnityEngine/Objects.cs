// Stand-in for Unity's engine (UnityEngine): GameObject, Component, Transform, MonoBehaviour, for a
// plain player running the launcher's scripts under Mono; not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;

        public string name
        {
            get { return NameHolder().objectName; }
            set { NameHolder().objectName = value; }
        }

        internal virtual Object NameHolder() => this;

        // A GameObject leaves the world (deactivated, never updated again); a component is removed.
        public static void Destroy(Object obj)
        {
            lock (Player.gate)
            {
                if (obj is GameObject)
                {
                    Player.DestroyObject((GameObject)obj);
                }
                else if (obj is Component)
                {
                    Player.Disable(obj as MonoBehaviour);
                    (obj as MonoBehaviour)?.StopAllCoroutines();
                    ((Component)obj).gameObject.components.Remove((Component)obj);
                    Player.components.Remove((Component)obj);
                }
            }
        }

        // Kept objects stay when the player stops and unloads its scene; the others are destroyed.
        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).keptOnLoad = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        internal bool keptOnLoad;
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            lock (Player.gate)
            {
                Player.objects.Add(this);
            }
        }

        public RectTransform transform { get; }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            Player.Change(this, () => active = value);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            lock (Player.gate)
            {
                components.Add(component);
                Player.components.Add(component);
                Player.Refresh(component as MonoBehaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            lock (Player.gate)
            {
                return (T)(object)components.Find(c => c is T);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override Object NameHolder() => gameObject != null ? (Object)gameObject : this;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            Player.Change(gameObject, () =>
            {
                parent?.children.Remove(this);
                parent = newParent;
                newParent?.children.Add(this);
            });
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin;
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                lock (Player.gate)
                {
                    isEnabled = value;
                    Player.Refresh(this as MonoBehaviour);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            lock (Player.gate)
            {
                if (!gameObject.activeInHierarchy)
                {
                    Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                    return null;
                }
                Coroutine coroutine = new Coroutine { owner = this, routine = routine };
                Player.coroutines.Add(coroutine);
                Player.Step(coroutine);
                return coroutine;
            }
        }

        // The method of that name, of any visibility, here or in a base.
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = Player.FindMethod(GetType(), methodName);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name);
                return null;
            }
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopAllCoroutines()
        {
            lock (Player.gate)
            {
                Player.coroutines.ForEach(c => c.stopped |= c.owner == this);
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped;
        internal int resumeFrame;
        internal double resumeTime;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }
}
