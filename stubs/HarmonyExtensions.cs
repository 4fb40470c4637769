/*
 * Stand-in for Harmony.UnpatchSelf(), a member of the mod loader's Harmony fork that the served
 * Lib.Harmony lacks. It removes only the patches made under this instance's ID. Lib.Harmony's
 * UnpatchAll(Id) is not enough here: it removes a patch method from every owner, and both plugins
 * apply the same two postfixes.
 */
using System.Linq;

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            foreach (var original in harmony.GetPatchedMethods().ToList())
                harmony.Unpatch(original, HarmonyPatchType.All, harmony.Id);
        }
    }
}
