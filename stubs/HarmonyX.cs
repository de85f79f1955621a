// Stands in for BepInEx's Harmony build (HarmonyX): the one member the plug-in calls that Lib.Harmony 2.4.3 lacks.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Removes only the patches made by this Harmony instance's Id.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
