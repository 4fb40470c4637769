/*
 * Registers a plugin that, on load, detaches its game object from any parent and flags it
 * HideAndDontSave so scene changes neither save nor destroy it, then applies every Harmony patch
 * in its assembly and logs a load message. The static Instance and Logger give other code the
 * loaded plugin and its log source, and are usable only once Awake has set Instance.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using System.Runtime.CompilerServices;


namespace SpookyFX
{
    [BepInPlugin("Belririx.SpookyFX", "SpookyFX", "1.0")]
    public class SpookyFX : BaseUnityPlugin
    {
        internal static SpookyFX Instance { get; private set; } = null!;
        /// <summary>
        /// Reads through Instance, so it depends on Awake having already assigned it.
        /// </summary>
        internal new static ManualLogSource Logger => Instance._logger;
        private ManualLogSource _logger => base.Logger;
        internal Harmony? Harmony { get; set; }

        private void Awake()
        {
            Instance = this;

            // Prevent the plugin from being deleted
            this.gameObject.transform.parent = null;
            this.gameObject.hideFlags = HideFlags.HideAndDontSave;

            Patch();

            Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has loaded!");
        }

        internal void Patch()
        {
            // Reuses one Harmony object across repeated calls, so a later Unpatch removes
            // everything patched under this GUID.
            Harmony ??= new Harmony(Info.Metadata.GUID);

            Harmony.PatchAll();
        }

        internal void Unpatch()
        {
            Harmony?.UnpatchSelf();
        }

        private void Update()
        {
        }
    }
}
