// Stand-in for the Unity engine, which can't be had here: scene objects and components, positions,
// random numbers and the error log, with only what src/ and the example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        protected static readonly List<Object> live = new List<Object>();

        public virtual string name { get; set; }

        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();

        // Clones the component onto a new GameObject at the position, named as Unity names clones.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component
        {
            var clone = (T)original.MemberwiseClone();
            clone.gameObject = new GameObject(original.name + "(Clone)");
            clone.transform.position = position;
            live.Add(clone);
            return clone;
        }
    }

    public class GameObject : Object
    {
        public Transform transform { get; } = new Transform();

        public GameObject(string name) => this.name = name;

        // Creates the component and calls its Awake, as the engine does when a component is added.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            live.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Sprite : Object
    {
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static float value => (float)random.NextDouble();
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}
