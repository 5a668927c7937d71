/*
 * Combines the grabbable ingredient items placed as children of this object into a recipe's
 * products, and keeps the change in step across the network. Craft tallies the child items, picks
 * the first recipe that fits, then asks the server to despawn the consumed items and play the
 * craft animation. After an optional delay it asks the server to spawn the products. The server
 * spawns each product under this object and sends its scrap value to every client through a
 * ClientRpc.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TellaVex
{
    public class Crafter : NetworkBehaviour
    {
        /// <summary>
        /// Tool ids this crafter has; a recipe is usable only if every one of its tools appears
        /// here.
        /// </summary>
        public List<short>   tools = new List<short>();
        public Transform     spawnPos;
        public List<Recipe>  recipeList;

        [SerializeField] private Animator anim;
        /// <summary>
        /// Hash of the "Craft" state, used to check that the animator has it and to play it.
        /// </summary>
        private int craftAnim = Animator.StringToHash("Craft");

        public void Craft() => Craft(0);

        /// <summary>
        /// Async void, so callers cannot await it; the spawn RPCs run after the delay in
        /// milliseconds.
        /// </summary>
        public async void Craft(int delay)
        {
            var netObjects = new List<NetworkObject>();
            // Each entry is a pair of ingredient id and how many times it appears across all child
            // items, so one item listing two ids counts toward both.
            var ingredientList = new List<short[]>();
            var dishValue = 0;
            short craftCount = 0;
            var flag = false;

            // Only direct children are scanned; products spawned under this transform are scanned
            // too by the next craft if they carry an Ingredient.
            foreach (Transform item in transform)
            {
                if (item.TryGetComponent(out Ingredient ingredient) && item.TryGetComponent(out GrabbableObject grabbable))
                {
                    foreach (var ing in ingredient.ingredient)
                    {
                        flag = false;
                        foreach (var ingList in ingredientList)
                        {
                            if (ingList[0] == ing)
                            {
                                ingList[1]++;
                                flag = true;
                                break;
                            }
                        }

                        if (!flag) ingredientList.Add(new[] { ing, (short)1 });
                    }

                    // Non-consumable items still count toward the recipe but are neither despawned
                    // nor added to the value.
                    if (ingredient.consumable)
                    {
                        netObjects.Add(item.GetComponent<NetworkObject>());
                        dishValue += grabbable.scrapValue;
                    }

                    // Counts items, not ingredient ids, and is checked against the recipe's
                    // inclusive min and max.
                    craftCount++;
                }
            }

            if (craftCount == 0) return;

            // Recipes are tried in list order and the first full match wins, so earlier entries
            // take priority.
            foreach (var recipe in recipeList)
            {
                if (craftCount < recipe.min || craftCount > recipe.max) continue;

                flag = true;
                foreach (var tool in recipe.tools)
                    if (!tools.Contains(tool)) flag = false;

                if (flag)
                {
                    // Every required id must be present with at least the required count; one miss
                    // stops the check for this recipe.
                    foreach (var ing in recipe.ingredients)
                    {
                        flag = false;
                        foreach (var ingList in ingredientList)
                            if (ingList[0] == ing[0] && ingList[1] >= ing[1]) flag = true;
                        if (!flag) break;
                    }

                    if (flag)
                    {
                        foreach (var obj in netObjects)
                            if (obj != null) DeleteItemServerRpc(obj);

                        if (anim != null && anim.HasState(0, craftAnim)) AnimServerRpc();

                        await Task.Delay(delay, destroyCancellationToken);

                        for (var i = 0; i < recipe.quantity; i++)
                            SpawnItemServerRpc(recipeList.IndexOf(recipe), (int)(dishValue + Random.Range(recipe.minValue, dishValue * recipe.maxValue)) / recipe.quantity);

                        break;
                    }
                }
            }
        }

        [ServerRpc(RequireOwnership = false)]
        internal void DeleteItemServerRpc(NetworkObjectReference netObj)
        {
            // A reference that no longer resolves is ignored, so a repeated despawn request does
            // nothing.
            if (netObj.TryGet(out var networkObject)) networkObject.Despawn();
        }

        [ServerRpc(RequireOwnership = false)]
        public void SpawnItemServerRpc(int recipeIndex, int dishValue)
        {
            foreach (var product in recipeList[recipeIndex].product)
            {
                // Products are parented to this crafter at the spawn point's position and
                // rotation.
                var obj = Instantiate(product.spawnPrefab, spawnPos.position, spawnPos.rotation, transform);
                obj.GetComponent<NetworkObject>().Spawn();

                SpawnItemClientRpc(obj.GetComponent<NetworkObject>(), dishValue);
            }
        }

        [ClientRpc]
        private void SpawnItemClientRpc(NetworkObjectReference netObjRef, int value)
        {
            // Runs on every client so each copy of the spawned item shows the same scrap value.
            if (netObjRef.TryGet(out var netObj)) netObj.GetComponent<GrabbableObject>().SetScrapValue(value);
        }

        [ServerRpc(RequireOwnership = false)]
        private void AnimServerRpc()
        {
            AnimClientRpc();
        }

        [ClientRpc]
        private void AnimClientRpc()
        {
            // Restarts the craft state from its beginning, even if it is already playing.
            anim.Play(craftAnim, -1, 0f);
        }
    }
}
