// Stand-in for the game's own types: only what the plugin calls, and what the game sets them with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public enum BodyIndex
    {
    }

    public class ResourceAvailability
    {
        private Action onAvailable;
        private bool available;

        public void CallWhenAvailable(Action callback)
        {
            onAvailable += callback;
            if (available)
            {
                MakeAvailable();
            }
        }

        public void MakeAvailable()
        {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog
    {
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        // The game sets its bodies, and the catalog is ready.
        public static void SetBodyPrefabs(GameObject[] prefabs)
        {
            bodyPrefabs = prefabs;
            skins = prefabs.Select(body =>
                body.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins
                ?? Array.Empty<SkinDef>()).ToArray();
            availability.MakeAvailable();
        }

        public static GameObject FindBodyPrefab(string name) => bodyPrefabs.FirstOrDefault(body => body.name == name);

        public static BodyIndex FindBodyIndex(GameObject body) => (BodyIndex) Array.IndexOf(bodyPrefabs, body);
    }

    public class Language
    {
        private readonly Dictionary<string, string> source;
        private Dictionary<string, string> strings = new Dictionary<string, string>();

        public Language(Dictionary<string, string> source)
        {
            this.source = source;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            strings = new Dictionary<string, string>(source);
        }

        public void SetStringByToken(string token, string value) => strings[token] = value;

        public string GetString(string token) => strings.GetValueOrDefault(token);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class CharacterModel
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake()
        {
        }

        public struct GameObjectActivation
        {
        }

        public struct MeshReplacement
        {
            public Mesh mesh;
            public Renderer renderer;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
    }
}
