/*
 * Loads the two Halloween plugins against the stub PostProcessing and checks what their patches
 * and settings leave in the effects, the game's cached fields, Setup's patch owners and the log.
 * Each test starts with no Empress settings file and Time.time at zero. LoadAndSetup writes the
 * file before adding the plugin, then sets up a fresh PostProcessing so the Setup patch runs on
 * it. Dispose destroys the shared manager with every plugin on it and removes patches left under
 * the SpookyFX ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Empress.REPO.Halloween;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

// Harmony patches and the plugins' settings are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// The same path BaseUnityPlugin builds from the plugin's GUID, so text written here is
        /// what the plugin's ConfigFile reads.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine("BepInEx", "config", EmpressHalloweenBW.PluginGuid + ".cfg");
        private readonly GameObject _manager = new GameObject();

        public PluginTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            // Without this, a test that adds the plugin without LoadAndSetup would read a file
            // left by an earlier test.
            File.Delete(ConfigPath);
            // Time.time is static and the flicker test moves it.
            Time.time = 0f;
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_manager);
            new Harmony("Belririx.SpookyFX").UnpatchSelf();
        }

        private PostProcessing LoadAndSetup(string config = "")
        {
            // This must come before AddComponent: the ConfigFile reads the file once, in the
            // constructor that AddComponent runs, and a key missing from the file keeps its
            // default.
            File.WriteAllText(ConfigPath, config);
            _manager.AddComponent<EmpressHalloweenBW>();
            var postProcessing = new GameObject().AddComponent<PostProcessing>();
            // Setup is the patched method, so this runs the plugins' patches on the new instance.
            postProcessing.Setup();
            return postProcessing;
        }

        private static IEnumerable<string> PatchOwners() =>
            Harmony.GetPatchInfo(AccessTools.Method(typeof(PostProcessing), "Setup")).Owners;

        private static string LogOf(Action load)
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // The finally restores the console even when load throws, so later output is not
            // captured here.
            try { load(); } finally { Console.SetOut(console); }
            return log.ToString();
        }

        [Fact]
        public void EmpressLoadsItsSettingsFromItsFileWithDefaultsAndPatches()
        {
            PostProcessing pp = null;
            // Only Contrast is in the file, so contrast reads 40 while saturation keeps its
            // default of -100.
            var log = LogOf(() => pp = LoadAndSetup("[Grading]\nContrast = 40\n"));

            Assert.Contains("Empress Halloween B/W v1.0.0 loaded.", log);
            Assert.Contains(EmpressHalloweenBW.PluginGuid, PatchOwners());
            Assert.Equal(40f, pp.colorGrading.contrast.value);
            Assert.Equal(-100f, pp.colorGrading.saturation.value);
        }

        [Fact]
        public void SetupGetsTheThemeAndTheGameCacheTheSameValues()
        {
            var pp = LoadAndSetup();
            var pumpkin = new Color(0.95f, 0.45f, 0.10f, 1f);

            Assert.Equal((-100f, 15f), (pp.colorGrading.saturation.value, pp.colorGrading.contrast.value));
            Assert.Equal((true, 0.75f, 1.2f, false), (pp.grain.active, pp.grain.intensity.value, pp.grain.size.value, pp.grain.colored.value));
            Assert.Equal((pumpkin, 0.35f, 0.45f), (pp.vignette.color.value, pp.vignette.intensity.value, pp.vignette.smoothness.value));
            // The cached fields must hold the theme too, because the game's Update copies them
            // into the effects each frame.
            Assert.Equal((-100f, 15f, pumpkin, 0.35f, 0.45f),
                (pp.colorGradingSaturation, pp.colorGradingContrast, pp.vignetteColor, pp.vignetteIntensity, pp.vignetteSmoothness));
        }

        /// <summary>
        /// Speed 0 leaves the intensity at its base of 0.35, and a base of 0.95 expects 1, the top
        /// of the range. The cached field is checked as well, so the game's Update keeps the
        /// flickered value.
        /// </summary>
        [Theory]
        [InlineData("0.35", "0.15", "1.2", 0.25f, 0.4963f)]
        [InlineData("0.95", "0.15", "1.25", 0.2f, 1f)]
        [InlineData("0.35", "0.15", "0", 0.2f, 0.35f)]
        public void UpdateFlickersTheVignetteAroundItsBase(string baseIntensity, string amount, string speed, float time, float expected)
        {
            var pp = LoadAndSetup($"[Vignette]\nBaseIntensity = {baseIntensity}\nFlickerAmount = {amount}\nFlickerSpeed = {speed}\n");

            Time.time = time;
            pp.gameObject.SendMessage("Update");

            Assert.Equal(expected, pp.vignette.intensity.value, 4);
            Assert.Equal(expected, pp.vignetteIntensity, 4);
        }

        [Fact]
        public void DisabledThemeLeavesTheGamesOwnLook()
        {
            // With the theme off, every value is the stub's own: saturation 10, contrast 5, grain
            // off but coloured from Setup, and a black vignette at 0.25.
            var pp = LoadAndSetup("[General]\nEnabled = false\n");
            pp.gameObject.SendMessage("Update");

            Assert.Equal((10f, 5f), (pp.colorGrading.saturation.value, pp.colorGrading.contrast.value));
            Assert.Equal((false, true), (pp.grain.active, pp.grain.colored.value));
            Assert.Equal((new Color(0f, 0f, 0f, 1f), 0.25f), (pp.vignette.color.value, pp.vignette.intensity.value));
        }

        [Fact]
        public void ChangedSettingShowsOnTheNextFrame()
        {
            var pp = LoadAndSetup();

            // C_Contrast is static, so a new Value is picked up on the next Update with no write
            // to the file.
            EmpressHalloweenBW.C_Contrast.Value = 40f;
            pp.gameObject.SendMessage("Update");

            Assert.Equal(40f, pp.colorGrading.contrast.value);
        }

        [Fact]
        public void DestroyingEmpressRemovesOnlyItsPatches()
        {
            var empress = _manager.AddComponent<EmpressHalloweenBW>();
            // SpookyFX patches Setup too, and its patches must survive the Empress unload.
            _manager.AddComponent<SpookyFX.SpookyFX>();

            UnityEngine.Object.Destroy(empress);

            Assert.DoesNotContain(EmpressHalloweenBW.PluginGuid, PatchOwners());
            Assert.Contains("Belririx.SpookyFX", PatchOwners());
        }

        [Fact]
        public void SpookyFXDetachesHidesPatchesAndLogs()
        {
            // Gives the manager a parent, so the test can see that the plugin clears it when it
            // wakes.
            _manager.transform.parent = new GameObject().transform;

            var log = LogOf(() => _manager.AddComponent<SpookyFX.SpookyFX>());

            Assert.Null(_manager.transform.parent);
            Assert.Equal(HideFlags.HideAndDontSave, _manager.hideFlags);
            Assert.Contains("Belririx.SpookyFX", PatchOwners());
            Assert.Contains("Belririx.SpookyFX v1.0 has loaded!", log);
        }

        [Fact]
        public void SpookyFXUnpatchThenPatchRemovesAndRestoresItsPatches()
        {
            var spooky = _manager.AddComponent<SpookyFX.SpookyFX>();

            spooky.Unpatch();
            Assert.DoesNotContain("Belririx.SpookyFX", PatchOwners());
            spooky.Patch();
            Assert.Contains("Belririx.SpookyFX", PatchOwners());
        }

        /// <summary>
        /// The first row goes past every upper end and the second goes below every lower end. The
        /// expected ends are -100 to 0 for saturation, -100 to 100 for contrast, 0.3 to 3 for grain
        /// size, and 0 to 1 for the rest.
        /// </summary>
        [Theory]
        [InlineData("Saturation = 20\nContrast = 150\n[Grain]\nIntensity = 2\nSize = 5\n[Vignette]\nBaseIntensity = 2\nSmoothness = 2\n[PumpkinColor]\nR = 2\n",
            0f, 100f, 1f, 3f, 1f, 1f, 1f)]
        [InlineData("Saturation = -150\nContrast = -150\n[Grain]\nIntensity = -1\nSize = 0.1\n[Vignette]\nBaseIntensity = -1\nSmoothness = -1\n[PumpkinColor]\nR = -1\n",
            -100f, -100f, 0f, 0.3f, 0f, 0f, 0f)]
        public void OutOfRangeSettingsArePinnedToTheEnds(string settings, float saturation, float contrast, float grainIntensity,
            float grainSize, float vignetteIntensity, float smoothness, float red)
        {
            var pp = LoadAndSetup("[Grading]\n" + settings);

            Assert.Equal((saturation, contrast), (pp.colorGrading.saturation.value, pp.colorGrading.contrast.value));
            Assert.Equal((grainIntensity, grainSize), (pp.grain.intensity.value, pp.grain.size.value));
            Assert.Equal((vignetteIntensity, smoothness, red), (pp.vignette.intensity.value, pp.vignette.smoothness.value, pp.vignette.color.value.r));
        }

        [Fact]
        public void MissingEffectObjectLeavesEveryValueAsItWas()
        {
            LoadAndSetup();
            // This instance is never set up, so its vignette stays null while its grading and
            // grain exist.
            var pp = new GameObject().AddComponent<PostProcessing>();
            pp.colorGrading = new ColorGrading();
            pp.grain = new Grain();

            EmpressHalloweenBW.ApplyTheme(pp, perFramePulse: true);

            Assert.Equal((0f, false, 0f), (pp.colorGrading.saturation.value, pp.grain.active, pp.grain.intensity.value));
            // Neither the effects nor the cached fields change: grading and grain keep their zero
            // defaults, and the cache keeps 10 and 0.25.
            Assert.Equal((10f, 0.25f), (pp.colorGradingSaturation, pp.vignetteIntensity));
        }
    }
}
