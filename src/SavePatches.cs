/*
 * Harmony patches that store workbench tools and item stack data in the current ES3 save file.
 * They run only on the server. Saving runs before the game writes its own values. Loading runs
 * after the attached vehicle loads. Tools are stored as a JSON array of short ids, and a version
 * value of 0 is written with every save.
 */
using HarmonyLib;
using System.Linq;
using Unity.Netcode;
using Newtonsoft.Json;
using GameNetcodeStuff;
using UnityEngine;

namespace TellaVex {
    internal class SavePatches {
        internal static Workbench workbench;

        private const string versionSaveKey = "SelneTecVersion";
        private const string workbenchSaveKey = "SelneTecWorkbench";

        /// <summary>
        /// Being a prefix, this runs before the game writes its own values.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(GameNetworkManager), "SaveGameValues")]

        private static void SaveCrafters() {
            if (!StartOfRound.Instance.IsServer) return;
            try {
                string worldKey = GameNetworkManager.Instance.currentSaveFileName;
                ES3.Save<short>(versionSaveKey, 0, worldKey);
                if (workbench == null) {
                    // Removing the key when no workbench exists keeps an old tool list from
                    // loading later.
                    ES3.DeleteKey(workbenchSaveKey, worldKey);
                }
                else {
                    ES3.Save(workbenchSaveKey, JsonConvert.SerializeObject(workbench.tools.ToArray()), worldKey, new ES3Settings(ES3.ReferenceMode.ByRef));
                }
            } catch {
                Plugin.mls.LogError("Issue while saving Lorrolor Crafting Progression Core custom info. Aborting to prevent save break.");
            }
            // A separate try block lets stacks save even if the workbench save failed.
            try {
                foreach (Stack stack in Stack.stacks) {
                    stack.Save();
                }
            } catch {
                Plugin.mls.LogError("Issue while saving Lorrolor Crafting Progression Core item stack info. Aborting to prevent save break.");
            }
        }

        [HarmonyPostfix, HarmonyPatch(typeof(StartOfRound), "LoadAttachedVehicle")]
        static void LoadCrafters(StartOfRound __instance) {
            if (!__instance.IsServer) return;
            try {
                string worldKey = GameNetworkManager.Instance.currentSaveFileName;
                // Nothing loads unless both the saved key and a workbench exist.
                if (ES3.KeyExists(workbenchSaveKey, worldKey) && workbench != null) {
                    // AddRange appends to whatever the list already holds; it does not replace the
                    // list.
                    workbench.tools.AddRange(JsonConvert.DeserializeObject<short[]>(ES3.Load<string>(workbenchSaveKey, worldKey)));
                    workbench.LoadTools();
                }
            }
            catch {
                Plugin.mls.LogError("Issue while loading Lorrolor Crafting Progression Core custom info. Aborting to prevent save break.");
            }
        }
    }
}
