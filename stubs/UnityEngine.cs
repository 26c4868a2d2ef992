// Stand-in for UnityEngine, the game engine. Not the real engine: objects, components and materials
// live in memory, and nothing is rendered.
using Il2CppInterop.Runtime.Injection;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine;

/// <summary>
/// Engine objects are held in memory: a GameObject owns its components and a Transform tree, a
/// Material keeps named colors and floats in dictionaries, and ColorUtility parses hex strings.
/// </summary>
public class Object
{
    public string name { get; set; }
}

public class Component : Object
{
    public Component(IntPtr pointer) { }

    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
}

public class Behaviour : Component
{
    public Behaviour(IntPtr pointer) : base(pointer) { }
}

public class MonoBehaviour : Behaviour
{
    public MonoBehaviour(IntPtr pointer) : base(pointer) { }
}

public class GameObject : Object
{
    private readonly List<Component> m_Components = new();

    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform(this);
    }

    /// <summary>
    /// Creates the component through its IntPtr constructor and calls its Awake. A type from outside
    /// the engine has to be registered with Il2Cpp first.
    /// </summary>
    public T AddComponent<T>() where T : Component
    {
        if (typeof(T).Assembly != typeof(GameObject).Assembly && !ClassInjector.s_Registered.Contains(typeof(T)))
        {
            throw new InvalidOperationException($"{typeof(T)} is not registered in Il2Cpp");
        }
        var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero);
        component.gameObject = this;
        m_Components.Add(component);
        typeof(T).GetMethod("Awake")?.Invoke(component, null);
        return component;
    }

    public T GetComponent<T>() where T : Component => m_Components.OfType<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>() where T : Component =>
        m_Components.OfType<T>().Concat(transform.m_Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
}

public class Transform
{
    internal readonly List<Transform> m_Children = new();

    public GameObject gameObject { get; }

    public Vector3 localScale { get; set; } = Vector3.one;

    internal Transform(GameObject gameObject)
    {
        this.gameObject = gameObject;
    }

    /// <summary>
    /// Only adds this transform to the new parent's children. Unlike Unity, it does not take the
    /// transform out of an earlier parent's list. A null parent throws here, where Unity would make
    /// the transform a root.
    /// </summary>
    public void SetParent(Transform parent) => parent.m_Children.Add(this);
}

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 one => new(1f, 1f, 1f);

    public static Vector3 operator *(Vector3 v, float d) => new(v.x * d, v.y * d, v.z * d);
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color black => new(0f, 0f, 0f, 1f);

    public static Color operator *(Color c, float m) => new(c.r * m, c.g * m, c.b * m, c.a * m);

    public Color AlphaMultiplied(float multiplier) => this with { a = a * multiplier };
}

public static class ColorUtility
{
    /// <summary>
    /// Reads #RGB, #RGBA, #RRGGBB and #RRGGBBAA; anything else gives false.
    /// </summary>
    public static bool TryParseHtmlString(string htmlString, out Color color)
    {
        color = default;
        // Unlike Unity, named colors such as "red" are not read here; only the # forms give true.
        if (htmlString is not ['#', .. var hex] || hex.Length is not (3 or 4 or 6 or 8))
        {
            return false;
        }
        if (hex.Length < 6)
        {
            hex = string.Concat(hex.Select(c => $"{c}{c}"));
        }
        if (!uint.TryParse(hex.Length == 6 ? hex + "FF" : hex, NumberStyles.AllowHexSpecifier, null, out uint rgba))
        {
            return false;
        }
        color = new Color((rgba >> 24) / 255f, (rgba >> 16 & 255) / 255f, (rgba >> 8 & 255) / 255f, (rgba & 255) / 255f);
        return true;
    }
}

public class Light : Behaviour
{
    public Light(IntPtr pointer) : base(pointer) { }

    public Color color { get; set; } = new(1f, 1f, 1f, 1f);

    public float intensity { get; set; } = 1f;
}

public class Renderer : Component
{
    public Renderer(IntPtr pointer) : base(pointer) { }

    public Material[] materials { get; set; } = Array.Empty<Material>();
}

public class Shader : Object
{
}

public class Material : Object
{
    private readonly Dictionary<string, Color> m_Colors = new();

    private readonly Dictionary<string, float> m_Floats = new();

    public Material(Shader shader)
    {
        this.shader = shader;
    }

    public Shader shader { get; set; }

    public Color color
    {
        get => GetColor("_Color");
        set => SetColor("_Color", value);
    }

    public void SetColor(string name, Color value) => m_Colors[name] = value;

    public Color GetColor(string name) => m_Colors.GetValueOrDefault(name);

    public void SetFloat(string name, float value) => m_Floats[name] = value;

    public float GetFloat(string name) => m_Floats.GetValueOrDefault(name);
}
