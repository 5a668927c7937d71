/*
 * Extends Crafter with tools that players install by handing over an ingredient. Each tool id in
 * canAddTools pairs by index with an object in upgrades. An install goes from a client check to a
 * server check, then to a broadcast that adds the tool and shows its upgrade on every peer.
 * Clients that join later ask the server for the full tool list in Start. LoadTools shows the
 * upgrades for tools already in the list.
 */
using GameNetcodeStuff;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace TellaVex {
    public class SaveCrafter : Crafter
    {
        public List<GameObject> upgrades = new List<GameObject>();
        public List<short> canAddTools = new List<short>();
        /// <summary>
        /// Each sync broadcast reaches every client, including those that synced earlier, so this
        /// flag makes a client apply the list only once.
        /// </summary>
        private bool synced = false;

        public void AddTool(PlayerControllerB player) {
            // A tool id of -1 means the ingredient installs no tool.
            if (player.isHoldingObject && player.currentlyHeldObjectServer.TryGetComponent(out Ingredient ingredient) && ingredient.tool != -1 && canAddTools.Contains(ingredient.tool) && !tools.Contains(ingredient.tool)) {
                AddToolServerRpc(ingredient.tool);
                player.DespawnHeldObject();
            }
        }
        [ServerRpc(RequireOwnership = false)]
        private void AddToolServerRpc(short tool) {
            int index = canAddTools.IndexOf(tool);
            // The server repeats the checks because callers need not own this object.
            if (index < 0 || index >= upgrades.Count || tools.Contains(tool)) return;
            AddToolClientRpc(tool);
        }

        [ClientRpc]
        private void AddToolClientRpc(short tool) {
            // This also runs on the host, so its own list is updated here.
            tools.Add(tool);
            upgrades[canAddTools.IndexOf(tool)].SetActive(true);
        }

        //Syncing
        [ServerRpc(RequireOwnership = false)]
        private void SyncToolServerRpc() {
            SyncToolClientRpc(tools.ToArray());
        }

        [ClientRpc]
        private void SyncToolClientRpc(short[] addedTools) {
            // The server's list is already complete, so adding the broadcast tools again would
            // duplicate them.
            if (synced || IsServer) return;
            foreach (short tool in addedTools) {
                tools.Add(tool);
                upgrades[canAddTools.IndexOf(tool)].SetActive(true);
            }
            synced = true;
        }

        //Load
        public void LoadTools() {
            foreach (short tool in tools) {
                upgrades[canAddTools.IndexOf(tool)].SetActive(true);
            }
        }

        void Start() {
            // The host already holds the list, so only other peers request it.
            if (IsHost) return;
            SyncToolServerRpc();
        }
    }
}
