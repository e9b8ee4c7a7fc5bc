// Stand-in for the Unity engine: plain objects that let the plugin run outside the game. An asset
// bundle is the placeholder text format of src/assets/outsiders: one asset a line, its name and
// then the game components it carries.
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name = "";

    /// <summary>Calls OnDestroy and takes a component off its GameObject, as Unity does.</summary>
    public static void Destroy(Object obj)
    {
        Call(obj, "OnDestroy");
        if (obj is Component component) component.gameObject.Components.Remove(component);
    }

    internal static void Call(Object obj, string message) =>
        obj.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(obj, null);
}

public class Component : Object
{
    public GameObject gameObject = null!;
}

public class MonoBehaviour : Component;

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = [];

    public GameObject(string name) => this.name = name;

    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault()!;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>Adds the component and calls its Awake, as Unity does.</summary>
    public Component AddComponent(Type componentType)
    {
        var component = (Component)Activator.CreateInstance(componentType)!;
        component.gameObject = this;
        Components.Add(component);
        Call(component, "Awake");
        return component;
    }
}

public sealed class AssetBundle
{
    private readonly Dictionary<string, GameObject> _assets = [];

    public static AssetBundle LoadFromStream(Stream stream)
    {
        var bundle = new AssetBundle();
        using var reader = new StreamReader(stream);
        while (reader.ReadLine()?.Split(' ', StringSplitOptions.RemoveEmptyEntries) is { } words)
        {
            if (words.Length == 0) continue;
            var prefab = bundle._assets[words[0]] = new GameObject(words[0]);
            foreach (var component in words[1..]) prefab.AddComponent(typeof(AssetBundle).Assembly.GetType(component, true)!);
        }
        return bundle;
    }

    /// <summary>The same object each time, or null for a name the bundle lacks.</summary>
    public T LoadAsset<T>(string name) where T : Object => (_assets.GetValueOrDefault(name) as T)!;
}
