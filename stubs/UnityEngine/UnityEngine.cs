// Stand-in for the Unity engine (UnityEngine): only the members the scripts in src/ call, and what the example
// needs to play Unity's part (AddComponent, SendMessage, Instantiate, the end of a frame, a main-thread
// SynchronizationContext).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        // Clones the original's GameObject: new components, fresh events, and references between its own
        // components pointed at the clones.
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            var copy = new GameObject();
            var clones = new Dictionary<object, object> { [original.gameObject] = copy };
            foreach (var component in original.gameObject.components)
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                clones[component] = clone;
            }
            foreach (var clone in copy.components)
                foreach (var field in clone.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    var value = field.GetValue(clone);
                    if (value is Events.UnityEvent) field.SetValue(clone, new Events.UnityEvent());
                    else if (value != null && clones.TryGetValue(value, out var cloned)) field.SetValue(clone, cloned);
                }
            return (T)clones[original];
        }

        static readonly List<GameObject> destroying = new List<GameObject>();

        public static void Destroy(Object obj)
        {
            (obj as GameObject)?.SendMessage("OnDestroy");
            if (obj is GameObject gameObject) destroying.Add(gameObject);
        }

        // Unity destroys at the end of the frame; from then on a destroyed object's components can no longer reach it.
        public static void EndFrame()
        {
            foreach (var gameObject in destroying) gameObject.destroyed = true;
            destroying.Clear();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        // Calls the method of that name, private ones too, on every component that has one.
        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToArray())
                for (var type = component.GetType(); type != null; type = type.BaseType)
                {
                    var method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                    if (method == null) continue;
                    method.Invoke(component, null);
                    break;
                }
        }
    }

    public class Component : Object
    {
        GameObject owner;

        public GameObject gameObject
        {
            get => owner.destroyed ? throw new NullReferenceException("The object has been destroyed") : owner;
            internal set => owner = value;
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component { }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Rect rect => new Rect { height = sizeDelta.y };
    }

    public struct Rect
    {
        public float height;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; }
    }

    // The main thread's queue: continuations of async work are posted here and run when the frame loop pumps it.
    public class UnitySynchronizationContext : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int operations;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        // Runs what is queued, waiting for more while async work is still in flight; errors are logged, as Unity does.
        public void Run()
        {
            while (queue.TryTake(out var item, Volatile.Read(ref operations) > 0 ? Timeout.Infinite : 0))
            {
                try { item.callback(item.state); }
                catch (Exception e) { Debug.LogError(e); }
            }
        }
    }
}
