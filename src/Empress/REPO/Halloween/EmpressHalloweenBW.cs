/*
 * Gives the game's PostProcessing component a monochrome look with grain and a tinted vignette. On
 * load the plugin binds its settings and applies the Harmony patches in its assembly. Two
 * postfixes then call ApplyTheme after PostProcessing.Setup and after every PostProcessing.Update.
 * ApplyTheme finds the colour grading, grain and vignette objects by reflection, writes clamped
 * settings into them and copies the values into matching scalar fields when those exist. The
 * config entries are static state assigned only in Awake, and because ApplyTheme reads them on
 * each call, changed values take effect the next frame.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Empress.REPO.Halloween
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class EmpressHalloweenBW : BaseUnityPlugin
    {
        public const string PluginGuid = "empress.repo.halloweenbw";
        public const string PluginName = "Empress Halloween B/W";
        public const string PluginVersion = "1.0.0";

        // ---------- Config ----------
        internal static ConfigEntry<bool> C_Enabled;

        internal static ConfigEntry<float> C_Saturation;     // -100..0  (high-end look often uses -100)
        internal static ConfigEntry<float> C_Contrast;       // -100..100
        internal static ConfigEntry<float> C_GrainIntensity; // 0..1
        internal static ConfigEntry<float> C_GrainSize;      // 0..3
        internal static ConfigEntry<float> C_VignetteBase;   // 0..1
        internal static ConfigEntry<float> C_VignetteSmoothness; // 0..1
        /// <summary>
        /// Added on top of the base intensity and the sum clamped to 1, so a base of 0.9 with
        /// amount 0.15 peaks at 1 rather than 1.05.
        /// </summary>
        internal static ConfigEntry<float> C_FlickerAmount;  // 0..1 extra intensity
        /// <summary>
        /// A value of zero or below turns the flicker off entirely.
        /// </summary>
        internal static ConfigEntry<float> C_FlickerSpeed;   // cycles/sec

        // Pumpkin vignette color
        internal static ConfigEntry<float> C_PumpkinR;
        internal static ConfigEntry<float> C_PumpkinG;
        internal static ConfigEntry<float> C_PumpkinB;
        internal static ConfigEntry<float> C_PumpkinA;

        private Harmony _harmony;

        private void Awake()
        {
            // General
            C_Enabled = Config.Bind("General", "Enabled", true,
                "Master toggle for the Halloween B/W theme.");

            // Grading
            C_Saturation = Config.Bind("Grading", "Saturation", -100f,
                "Target saturation (-100..0). Use -100 for true B/W.");
            C_Contrast = Config.Bind("Grading", "Contrast", 15f,
                "Contrast boost (-100..100).");

            // Grain
            C_GrainIntensity = Config.Bind("Grain", "Intensity", 0.75f,
                "Film grain intensity (0..1).");
            C_GrainSize = Config.Bind("Grain", "Size", 1.2f,
                "Film grain size (0.3..3).");

            // Vignette
            C_VignetteBase = Config.Bind("Vignette", "BaseIntensity", 0.35f,
                "Base vignette intensity (0..1).");
            C_VignetteSmoothness = Config.Bind("Vignette", "Smoothness", 0.45f,
                "Vignette smoothness (0..1).");
            C_FlickerAmount = Config.Bind("Vignette", "FlickerAmount", 0.15f,
                "Extra intensity added by flicker (0..1).");
            C_FlickerSpeed = Config.Bind("Vignette", "FlickerSpeed", 1.2f,
                "Flicker speed in cycles/sec.");

            // Pumpkin color
            C_PumpkinR = Config.Bind("PumpkinColor", "R", 0.95f, "Pumpkin orange R (0..1).");
            C_PumpkinG = Config.Bind("PumpkinColor", "G", 0.45f, "Pumpkin orange G (0..1).");
            C_PumpkinB = Config.Bind("PumpkinColor", "B", 0.10f, "Pumpkin orange B (0..1).");
            C_PumpkinA = Config.Bind("PumpkinColor", "A", 1.0f, "Pumpkin color alpha (0..1).");

            _harmony = new Harmony(PluginGuid);
            // A patch failure is only logged, so the settings stay bound and the plugin still
            // finishes loading.
            try
            {
                _harmony.PatchAll(typeof(EmpressHalloweenBW).Assembly);
                Logger.LogInfo("Empress Halloween B/W v1.0.0 loaded. Time to make it spooky.");
            }
            catch (Exception e)
            {
                Logger.LogError($"[{PluginName}] Failed to patch: {e}");
            }
        }

        private void OnDestroy()
        {
            // UnpatchSelf removes only patches made under this plugin's Harmony ID.
            try { _harmony?.UnpatchSelf(); } catch { /* ignore */ }
        }

        // Apply to PostProcessing.* via reflection to avoid referencing internals
        internal static void ApplyTheme(PostProcessing pp, bool perFramePulse)
        {
            // When disabled, nothing is written, so the component keeps whatever values it already
            // holds.
            if (pp == null || !C_Enabled.Value) return;

            // Fields are looked up by name on every call; AccessTools.Field yields null for a
            // missing name, which the checks below rely on.
            var t = typeof(PostProcessing);
            var fColorGrading = AccessTools.Field(t, "colorGrading");
            var fGrain = AccessTools.Field(t, "grain");
            var fVignette = AccessTools.Field(t, "vignette");

            // Cached scalar fields in newer versions
            var fCGSat = AccessTools.Field(t, "colorGradingSaturation");
            var fCGCon = AccessTools.Field(t, "colorGradingContrast");
            var fVigClr = AccessTools.Field(t, "vignetteColor");
            var fVigInt = AccessTools.Field(t, "vignetteIntensity");
            var fVigSmt = AccessTools.Field(t, "vignetteSmoothness");

            // All three effect objects are required; if any field is missing the whole theme is
            // skipped, while the cached scalar fields stay optional.
            if (fColorGrading == null || fGrain == null || fVignette == null) return;

            var colorGrading = fColorGrading.GetValue(pp) as ColorGrading;
            var grain = fGrain.GetValue(pp) as Grain;
            var vignette = fVignette.GetValue(pp) as Vignette;
            // The as casts also yield null for a field holding an unexpected type, which ends the
            // call here.
            if (colorGrading == null || grain == null || vignette == null) return;

            // ---- Color grading ----
            float sat = Mathf.Clamp(C_Saturation.Value, -100f, 0f);
            // Out-of-range settings are pinned to the ends, so a contrast of 150 becomes 100 and a
            // saturation of 20 becomes 0.
            float con = Mathf.Clamp(C_Contrast.Value, -100f, 100f);

            colorGrading.saturation.value = sat;
            colorGrading.contrast.value = con;

            // Keep the game's cache in sync (if present)
            fCGSat?.SetValue(pp, sat);
            fCGCon?.SetValue(pp, con);

            // ---- Grain ----
            grain.active = true;
            grain.intensity.value = Mathf.Clamp01(C_GrainIntensity.Value);
            // Clamped to 0.3..3, so a size of 0.1 becomes 0.3 and 5 becomes 3.
            grain.size.value = Mathf.Clamp(C_GrainSize.Value, 0.3f, 3f);
            grain.colored.value = false; // monochrome look

            // ---- Vignette (pumpkin color + base) ----
            var pumpkinColor = new Color(
                Mathf.Clamp01(C_PumpkinR.Value),
                Mathf.Clamp01(C_PumpkinG.Value),
                Mathf.Clamp01(C_PumpkinB.Value),
                Mathf.Clamp01(C_PumpkinA.Value)
            );
            // This clamped base is also the starting point for the flicker below.
            float baseInt = Mathf.Clamp01(C_VignetteBase.Value);
            float smth = Mathf.Clamp01(C_VignetteSmoothness.Value);

            vignette.color.value = pumpkinColor;
            vignette.intensity.value = baseInt;
            vignette.smoothness.value = smth;

            fVigClr?.SetValue(pp, pumpkinColor);
            // On the Setup path this base intensity is the final value, since no pulse is added
            // there.
            fVigInt?.SetValue(pp, baseInt);
            fVigSmt?.SetValue(pp, smth);

            // ---- Flicker (applied per Update) ----
            if (perFramePulse)
            {
                float flicker = 0f;
                float amt = Mathf.Clamp01(C_FlickerAmount.Value);
                float spd = Mathf.Max(0f, C_FlickerSpeed.Value);
                // With the defaults of 0.15 and 1.2, the sine completes one cycle about every 0.83
                // s and is mapped from -1..1 to 0..1, so the added intensity swings between 0 and
                // 0.15.
                if (amt > 0f && spd > 0f)
                {
                    // 0..1 sin wave mapped onto flicker add
                    flicker = (Mathf.Sin(Time.time * spd * Mathf.PI * 2f) * 0.5f + 0.5f) * amt;
                }

                // With the default base of 0.35 the intensity moves between 0.35 and 0.5; the
                // clamp matters only when base plus amount exceeds 1.
                float vInt = Mathf.Clamp01(baseInt + flicker);
                // Overwrites the base intensity written earlier in the same call, in both the
                // effect object and the cached field.
                vignette.intensity.value = vInt;
                fVigInt?.SetValue(pp, vInt);
            }
        }
    }

    // Re-apply whenever the pipeline (re)builds its effect list
    [HarmonyPatch(typeof(PostProcessing), "Setup")]
    internal static class Patch_PostProcessing_Setup
    {
        /// <summary>
        /// Setup rebuilds the effects, so the theme is written again right after it, without the
        /// pulse.
        /// </summary>
        private static void Postfix(PostProcessing __instance)
            => EmpressHalloweenBW.ApplyTheme(__instance, perFramePulse: false);
    }

    // Also apply once per frame to animate flicker and take any live edits from sliders
    [HarmonyPatch(typeof(PostProcessing), "Update")]
    internal static class Patch_PostProcessing_Update
    {
        /// <summary>
        /// Runs after the game's own Update each frame, so the themed values replace anything
        /// Update wrote and the flicker advances with Time.time.
        /// </summary>
        private static void Postfix(PostProcessing __instance)
            => EmpressHalloweenBW.ApplyTheme(__instance, perFramePulse: true);
    }
}
