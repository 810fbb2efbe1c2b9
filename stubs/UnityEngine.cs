// Stand-in for the Unity engine: only what the plugin and the example call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only null tests false in this stub; in Unity a destroyed object tests false too.
    /// </summary>
    public class Object
    {
        public string name;

        // A missing object tests false, as the engine's do.
        public static implicit operator bool(Object o) => o is not null;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        // Depth first, in the order attached.
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            components.OfType<T>()
                .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Only adds to the new parent's children and records no parent, unlike Unity, which also
        /// detaches the transform from its old parent.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class MonoBehaviour : Component
    {
    }

    public class Renderer : Component
    {
    }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Shader : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
    }

    // The placeholder bundle names its assets, one a line; each loads as a blank one, the same each time.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                bundle.assets[line.Trim()] = null;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object, new() =>
            assets.TryGetValue(name, out var asset) ? (T) (assets[name] = asset ?? new T { name = name }) : null;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<object, object> assets = new Dictionary<object, object>();

        public static void Register(object key, object asset) => assets[key] = asset;

        /// <summary>
        /// The result is ready at once here, while Unity's Addressables load asynchronously until
        /// waited on.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) =>
            new AsyncOperationHandle<T> { Result = (T) assets[key] };
    }

    public struct AsyncOperationHandle<T>
    {
        public T Result;

        public T WaitForCompletion() => Result;
    }
}
