// Plays the loader and the game around the plugin, on the stand-ins in stubs/.
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using RoR2.ContentManagement;
using TrickyMod;
using UnityEngine;
using UnityEngine.AddressableAssets;

// Fills the shader address and unlockable list before the plugin starts.
Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", new Shader { name = "HGStandard" });
ContentManager.unlockableDefs = new[] { new UnlockableDef { cachedName = "Tricky" } };

// The loader puts the plugin on a GameObject, and the engine calls its Start.
var plugin = new GameObject("TrickyMod").AddComponent<TrickyModPlugin>();
typeof(TrickyModPlugin).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);

var body = new GameObject("MercBody");
// The body reaches its model through ModelLocator; the skin controller and five Renderer parts
// hang off the model.
var model = new GameObject("mdlMerc");
body.AddComponent<ModelLocator>().modelTransform = model.transform;
model.AddComponent<ModelSkinController>().skins = new[] { new SkinDef { name = "Default", nameToken = "DEFAULT" } };
for (var i = 0; i < 5; i++)
{
    var part = new GameObject($"Part{i}");
    part.AddComponent<Renderer>();
    part.transform.SetParent(model.transform);
}
// Marks the catalog available, which runs any callbacks queued earlier through CallWhenAvailable,
// so work the plugin deferred in Start happens here.
BodyCatalog.SetBodyPrefabs(new[] { body });
var language = new Language(new Dictionary<string, string> { ["GARDETIX_SKIN_TRICKYDEF_NAME"] = "Own string" });
// The source gives the token its own text; the printed name shows what GetString returns after
// this load.
language.LoadStrings();

foreach (var skin in BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(body)])
{
    Console.WriteLine($"{skin.name}: \"{language.GetString(skin.nameToken)}\", unlockable {skin.unlockableDef?.cachedName}");
    // The Default skin has no renderer infos or mesh replacements, so the null arrays fall back to
    // empty ones.
    foreach (var info in skin.rendererInfos ?? [])
    {
        Console.WriteLine($"  {info.renderer.gameObject.name}: {info.defaultMaterial.name} on {info.defaultMaterial.shader.name}");
    }
    foreach (var replacement in skin.meshReplacements ?? [])
    {
        Console.WriteLine($"  {replacement.renderer.gameObject.name}: mesh {replacement.mesh.name}");
    }
}
