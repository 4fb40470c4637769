/*
 * Does the host's part and no more: adds both plugins to a manager object as the mod loader does,
 * builds the game's post-processing, runs a few frames printing what each one shows, then
 * destroys the manager so both plugins unload. Settings come from BepInEx/config under the
 * working directory.
 */
using System;
using UnityEngine;

var manager = new GameObject();
manager.AddComponent<Empress.REPO.Halloween.EmpressHalloweenBW>();
manager.AddComponent<SpookyFX.SpookyFX>();

var postProcessing = new GameObject().AddComponent<PostProcessing>();
postProcessing.Setup();

for (var frame = 0; frame < 10; frame++)
{
    Time.time = frame * 0.1f;
    postProcessing.gameObject.SendMessage("Update");

    var grading = postProcessing.colorGrading;
    var grain = postProcessing.grain;
    var vignette = postProcessing.vignette;
    Console.WriteLine($"t={Time.time:0.0}s saturation {grading.saturation.value} contrast {grading.contrast.value} | " +
        $"grain on={grain.active} intensity {grain.intensity.value} size {grain.size.value} coloured={grain.colored.value} | " +
        $"vignette {vignette.color.value} intensity {vignette.intensity.value:0.000} smoothness {vignette.smoothness.value}");
}

UnityEngine.Object.Destroy(manager);
