/*
 * Stand-in for the game's own PostProcessing component (global namespace, as in the game). Setup
 * builds the colour grading, grain and vignette from the cached values below, and Update writes
 * those values into them each frame. Its own look is in colour, with no grain and a plain dark
 * vignette, so a themed value is visibly the plugin's.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessing : MonoBehaviour
{
    public ColorGrading colorGrading;
    public Grain grain;
    public Vignette vignette;

    public float colorGradingSaturation = 10f;
    public float colorGradingContrast = 5f;
    public Color vignetteColor = new Color(0f, 0f, 0f, 1f);
    public float vignetteIntensity = 0.25f;
    public float vignetteSmoothness = 0.2f;

    // Kept out of line, so a Harmony patch on it runs wherever it is called from.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup()
    {
        colorGrading = new ColorGrading();
        grain = new Grain { colored = { value = true } };
        vignette = new Vignette();
        WriteCachedValues();
    }

    private void Update() => WriteCachedValues();

    private void WriteCachedValues()
    {
        colorGrading.saturation.value = colorGradingSaturation;
        colorGrading.contrast.value = colorGradingContrast;
        vignette.color.value = vignetteColor;
        vignette.intensity.value = vignetteIntensity;
        vignette.smoothness.value = vignetteSmoothness;
    }
}
