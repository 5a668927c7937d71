// Stand-in for HarmonyX's Harmony.PatchAll(Type), which BepInEx ships and Lib.Harmony lacks;
// it hands on to Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, System.Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
