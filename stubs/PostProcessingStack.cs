/*
 * Stand-in for the engine's post-processing stack: the three effects that the game's
 * PostProcessing holds, with only the parameters the plugins set, each keeping its value in a
 * field named value.
 */
namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;
    }

    public sealed class ColorGrading
    {
        public ParameterOverride<float> saturation = new();
        public ParameterOverride<float> contrast = new();
    }

    public sealed class Grain
    {
        public bool active;
        public ParameterOverride<float> intensity = new();
        public ParameterOverride<float> size = new();
        public ParameterOverride<bool> colored = new();
    }

    public sealed class Vignette
    {
        public ParameterOverride<Color> color = new();
        public ParameterOverride<float> intensity = new();
        public ParameterOverride<float> smoothness = new();
    }
}
