/*
 * Stand-in for the Unity engine: only the members that the plugins and the example call. As the
 * engine does, it calls a component's Awake, OnDestroy and other messages by name through
 * reflection, private ones included. Time.time is set by whoever runs the frames.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public class Object
    {
        public HideFlags hideFlags { get; set; }

        // Destroying a GameObject destroys each of its components.
        public static void Destroy(Object obj)
        {
            // This runs at once and calls OnDestroy before returning, whereas Unity delays
            // destruction until after the current Update loop.
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.components.ToArray()) Destroy(component);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.Message("OnDestroy");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal void Message(string methodName)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            GetType().GetMethod(methodName, flags, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform
    {
        public Transform parent { get; set; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            component.Message("Awake");
            return component;
        }

        public void SendMessage(string methodName)
        {
            // A component without the method is skipped silently, whereas Unity's SendMessage by
            // default logs an error when nothing receives it.
            foreach (var component in components.ToArray()) component.Message(methodName);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r:0.000}, {g:0.000}, {b:0.000}, {a:0.000})";
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;

        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Sin(float f) => MathF.Sin(f);
    }

    public static class Time
    {
        public static float time { get; set; }
    }
}
