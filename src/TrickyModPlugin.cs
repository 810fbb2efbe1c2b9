/*
 * Loads an asset bundle embedded in the assembly and gives two of its materials the game's
 * standard shader. It also adds a display string for the skin's name token whenever a Language
 * loads its strings. Once the body catalog is ready, it builds a SkinDef for MercBody and appends
 * it to both the model's ModelSkinController and BodyCatalog.skins. Start must load the bundle
 * before anything else runs, because ReplaceShaders and the skin builder read the static
 * assetBundle. Each skin field is set through TryCatchThrow, so a failure names the field in the
 * log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using BepInEx.Logging;

namespace TrickyMod
{
    [BepInPlugin("com.Gardetix.TrickyMod", "TrickyMod", "1.0.0")]
    public class TrickyModPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Start; InstanceLogger yields null until then, so the logging in
        /// AddMercBodyTrickyDefSkin relies on Start having already run.
        /// </summary>
        internal static TrickyModPlugin Instance { get; private set; }
        internal static ManualLogSource InstanceLogger => Instance?.Logger;
        
        private static AssetBundle assetBundle;
        /// <summary>
        /// Keeps references to the bundle materials whose shader was swapped; the shown code only
        /// adds to it.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        private void Start()
        {
            Instance = this;
            // The bundle is kept in a static field and never unloaded, because the icon, materials
            // and meshes are loaded from it later, after Start has returned.
            using (var assetStream =
                Assembly.GetExecutingAssembly().GetManifestResourceStream("TrickyMod.jeamstrickymod"))
            {
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            // FindBodyPrefab, FindBodyIndex and BodyCatalog.skins need a populated catalog, so
            // skin creation is deferred until it is available.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // With HookEndpointManager, the delegate's first parameter receives the original
            // LoadStrings, which the hook calls itself.
            HookEndpointManager.Add(typeof(Language).GetMethod(nameof(Language.LoadStrings)),
                (Action<Action<Language>, Language>) LanguageLoadStrings);

            ReplaceShaders();
        }
        
        private static void ReplaceShaders()
        {
            // These are the same two materials later used as defaultMaterial in the renderer
            // infos, so they already use the game's shader by then.
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Resources/TrickyMat.mat",
                "Assets/Resources/StopMat.mat");
        }
        
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the shader is loaded, and that single shader instance
            // is assigned to every listed material.
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            for (var i = 0; i < materialPaths.Length; i++)
            {
                var mat = assetBundle.LoadAsset<Material>(materialPaths[i]);
                mat.shader = shader;
                materialsWithRoRShader.Add(mat);
            }
        }

        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original loader runs first, so the token is added after the language's own
            // strings, for every language that loads.
            orig(self);
            self.SetStringByToken("GARDETIX_SKIN_TRICKYDEF_NAME", "Tricky");
        }

        /// <summary>
        /// Never calls orig, so while this hook is installed SkinDef.Awake does nothing.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }

        private static void BodyCatalogInit()
        {
            // NonPublic | Instance is required because Awake is a private instance method.
            var method = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            // The hook covers only the skin construction, so CreateInstance on SkinDef does not
            // run Awake there. Removing it afterwards leaves every other SkinDef untouched.
            HookEndpointManager.Add(method, (Action<Action<SkinDef>, SkinDef>) Nothing);
            AddMercBodyTrickyDefSkin();
            HookEndpointManager.Remove(method, (Action<Action<SkinDef>, SkinDef>) Nothing);
        }

        private static void AddMercBodyTrickyDefSkin()
        {
            var bodyName = "MercBody";
            var skinName = "TrickyDef";

            try
            {
                // Each missing prerequisite logs a warning and returns before anything is
                // modified.
                var body = BodyCatalog.FindBodyPrefab(bodyName);
                if (!body)
                {
                    InstanceLogger.LogWarning(
                        $"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }

                var modelLocator = body.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning(
                        $"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                var model = modelLocator.modelTransform.gameObject;
                var skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning(
                        $"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }

                // Passing true includes inactive renderers; the indices 3 and 4 used below depend
                // on this hierarchy order.
                var renderers = model.GetComponentsInChildren<Renderer>(true);


                var skin = ScriptableObject.CreateInstance<SkinDef>();

                TryCatchThrow("Icon", () =>
                        skin.icon = assetBundle.LoadAsset<Sprite>(
                        "Assets\\SkinMods\\TrickyMod\\Icons\\TrickyDefIcon.png"));
                skin.name = skinName;
                skin.nameToken = "GARDETIX_SKIN_TRICKYDEF_NAME";
                skin.rootObject = model;

                // The controller's first skin is the base the new skin builds on.
                TryCatchThrow("Base Skins", () => skin.baseSkins = new[]
                {
                    // Default skin
                    skinController.skins[0]
                });
                // FirstOrDefault gives null when no unlockable has cachedName "Tricky", leaving
                // the skin without an unlockable.
                TryCatchThrow("Unlockable Name", () =>
                        skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Tricky"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());

                // Renderers 3 and 4 pair with the mesh replacements below. With fewer than five
                // renderers, the index error surfaces as a FieldException labelled "Renderer
                // Infos".
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/TrickyMat.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = false,
                        renderer = renderers[3]
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/StopMat.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = false,
                        renderer = renderers[4]
                    }
                });
                
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[]
                {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\TrickyMod\\Meshes\\TrickyG3Coat.001.mesh"),
                        renderer = renderers[3]
                    },
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\TrickyMod\\Meshes\\TrickyG3StreetSign.003.mesh"),
                        renderer = renderers[4]
                    }
                });
                
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

                // Adding the skin to the model
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                // Array.Resize allocates a new array. For example, 3 skins become a length-4
                // array, and the new skin goes at index 3.
                skinController.skins[skinController.skins.Length - 1] = skin;
                // The catalog entry is replaced with the enlarged array, so the catalog and the
                // controller refer to the same skins.
                BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)] = skinController.skins;
            }
            catch (FieldException e)
            {
                // Message holds the TryCatchThrow label, and InnerException holds the actual
                // error.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                // Covers failures raised outside TryCatchThrow, such as the catalog lookups or the
                // array resize.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// Wraps any exception from the action in a FieldException carrying the label; a null
        /// action does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                throw new FieldException(message, ex);
            }
        }

        /// <summary>
        /// Thrown only by TryCatchThrow, so catching it tells AddMercBodyTrickyDefSkin which field
        /// step failed.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }
    }
}
