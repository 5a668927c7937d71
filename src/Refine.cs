/*
 * Turns a held ingredient into crafted products: Craft runs locally, finds the first recipe
 * matching the held item, asks the server to spawn that recipe's products, then despawns the held
 * item. The server checks the recipe index, spawns each product at spawnPos and broadcasts the
 * value it should carry. Each client then sets that value on its copy of the item.
 */
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;

namespace TellaVex {
    public class Refine : NetworkBehaviour {
        public Transform spawnPos;
        public List<Recipe> recipeList;

        public void Craft(PlayerControllerB playerWhoTriggered) {
            if (!playerWhoTriggered.isHoldingObject) return;

            GrabbableObject heldObject = playerWhoTriggered.currentlyHeldObjectServer;
            // Held items without an Ingredient component are left in the player's hand.
            if (!heldObject.TryGetComponent<Ingredient>(out Ingredient ingredient)) return;
            foreach (Recipe recipe in recipeList) {
                // Only the first entry of the recipe's first ingredient group is compared, and the
                // first matching recipe wins.
                if (ingredient.ingredient.Contains(recipe.ingredients[0][0])) {
                    for (int i = 0; i < recipe.quantity; i++) {
                        // Each loop pass rolls its own random bonus, and integer division splits
                        // the total across the batch: scrapValue 40, quantity 2, bonus 20 gives
                        // (40 + 20) / 2 = 30 for that call.
                        SpawnItemServerRpc(recipeList.IndexOf(recipe), ((int)(heldObject.scrapValue + Random.Range(recipe.minValue, heldObject.scrapValue * recipe.maxValue)))/recipe.quantity);
                    }
                    playerWhoTriggered.DespawnHeldObject();
                    return;
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void SpawnItemServerRpc(int recipeIndex, int dishValue) {
            // Any client may call this RPC, so the index is checked before it is used.
            if (recipeList == null || recipeIndex < 0 || recipeIndex >= recipeList.Count) return;
            foreach (Item product in recipeList[recipeIndex].product) {
                GameObject spawnedItem = Instantiate(product.spawnPrefab, spawnPos.position, spawnPos.rotation, transform);
                spawnedItem.GetComponent<NetworkObject>().Spawn();
                SpawnItemClientRpc(spawnedItem.GetComponent<NetworkObject>(), dishValue);
            }
        }

        [ClientRpc]
        private void SpawnItemClientRpc(NetworkObjectReference netObjRef, int value) {
            // If the object is not yet known on this client, TryGet fails and its value stays
            // unchanged.
            if (netObjRef.TryGet(out NetworkObject networkObject)) {
                networkObject.GetComponent<GrabbableObject>().SetScrapValue(value);
            }
        }
    }
}
