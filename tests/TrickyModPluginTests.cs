/*
 * Drives TrickyModPlugin's non-public Start by reflection against a hand-built game and checks
 * what it leaves. xUnit builds a new instance per test, so the constructor captures console output
 * and registers the shader and Tricky unlockable each time. The Start helper then builds MercBody
 * with five Renderer parts, minus one optional piece, fills BodyCatalog, starts a fresh plugin and
 * returns the body's skins. Tests cover the added skin's fields, the name token across loads, the
 * material shader and each failure report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using Xunit;

namespace TrickyMod.Tests
{
    // The stand-ins keep static state, so each test sets the game up before Start.
    public class TrickyModPluginTests
    {
        /// <summary>
        /// Collects what the plugin's logger writes, since the logger prints to the console;
        /// ErrorIsReported searches it.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        private readonly Shader shader = new Shader();
        private readonly SkinDef defaultSkin = new SkinDef();
        private readonly GameObject model = new GameObject("Model");

        public TrickyModPluginTests()
        {
            Console.SetOut(output);
            Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", shader);
            ContentManager.unlockableDefs = new[] { new UnlockableDef { cachedName = "Tricky" } };
        }

        // Sets the game's MercBody up without the part named, then starts the plugin.
        private SkinDef[] Start(string missing = "")
        {
            var body = new GameObject(missing == "MercBody" ? "Body" : "MercBody");
            if (missing != "ModelLocator")
            {
                // The model case keeps the locator but gives it a null transform, which the test
                // expects to end in a logged NullReferenceException.
                body.AddComponent<ModelLocator>().modelTransform = missing == "model" ? null : model.transform;
            }
            if (missing != "ModelSkinController")
            {
                model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
            }
            // Four parts, not five: the skin's infos use renderers 3 and 4, so the fifth is absent
            // and a Renderer Infos warning is expected.
            for (var i = 0; i < (missing == "Renderer" ? 4 : 5); i++)
            {
                var part = new GameObject($"Part{i}");
                part.AddComponent<Renderer>();
                part.transform.SetParent(model.transform);
            }
            // The catalog is available from here on, so callbacks the plugin queues in Start run
            // at once.
            BodyCatalog.SetBodyPrefabs(new[] { body });
            typeof(TrickyModPlugin).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new GameObject("Plugin").AddComponent<TrickyModPlugin>(), null);
            // Read after Start, so it shows the skins the plugin left; index 0 because the catalog
            // holds this single body.
            return BodyCatalog.skins[0];
        }

        [Fact]
        public void StartAddsTrickyDefSkinToMercBody()
        {
            var skins = Start();
            var skin = skins.Last();
            // Depth first in attach order, so renderers 3 and 4 are Part3 and Part4.
            var renderers = model.GetComponentsInChildren<Renderer>(true);
            Assert.Equal(new[] { defaultSkin, skin }, skins);
            Assert.Equal("TrickyDef", skin.name);
            Assert.Equal("GARDETIX_SKIN_TRICKYDEF_NAME", skin.nameToken);
            Assert.NotNull(skin.icon);
            Assert.Same(model, skin.rootObject);
            Assert.Equal(new[] { defaultSkin }, skin.baseSkins);
            Assert.Same(ContentManager.unlockableDefs[0], skin.unlockableDef);
            Assert.Equal(new[] { renderers[3], renderers[4] }, skin.rendererInfos.Select(info => info.renderer));
            Assert.All(skin.rendererInfos, info => Assert.Equal(ShadowCastingMode.Off, info.defaultShadowCastingMode));
            Assert.Equal(new[] { renderers[3], renderers[4] }, skin.meshReplacements.Select(mesh => mesh.renderer));
            Assert.Contains("Coat", skin.meshReplacements[0].mesh.name);
            Assert.Contains("StreetSign", skin.meshReplacements[1].mesh.name);
        }

        [Fact]
        public void NameTokenReadsTrickyAfterEachLoad()
        {
            Start();
            var language = new Language(new Dictionary<string, string> { ["GARDETIX_SKIN_TRICKYDEF_NAME"] = "Own" });
            language.LoadStrings();
            // The source says Own, so reading Tricky after both loads means the value is set again
            // after every load, not once.
            Assert.Equal("Tricky", language.GetString("GARDETIX_SKIN_TRICKYDEF_NAME"));
            language.LoadStrings();
            Assert.Equal("Tricky", language.GetString("GARDETIX_SKIN_TRICKYDEF_NAME"));
        }

        [Fact]
        public void MaterialsCarryTheGameShader()
        {
            var skin = Start().Last();
            Assert.All(skin.rendererInfos, info => Assert.Same(shader, info.defaultMaterial.shader));
        }

        [Theory]
        [InlineData("MercBody", "because \"MercBody\" doesn't exist")]
        [InlineData("ModelLocator", "doesn't have \"ModelLocator\" component")]
        [InlineData("ModelSkinController", "doesn't have \"ModelSkinController\" component")]
        [InlineData("Renderer", "[Warning: TrickyMod] Field causing issue: Renderer Infos")]
        [InlineData("model", "[Error: TrickyMod] System.NullReferenceException")]
        public void ErrorIsReportedAndNoSkinAdded(string missing, string report)
        {
            var skins = Start(missing);
            Assert.Contains(report, output.ToString());
            Assert.DoesNotContain(skins, skin => skin.name == "TrickyDef");
        }
    }
}
