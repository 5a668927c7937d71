/*
 * Lets a tree be felled when a player hits it while holding an ingredient whose tool value is 2,
 * possibly dropping items.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace TellaVex;

public class TreeHit : MonoBehaviour, IHittable {
	bool IHittable.Hit(int force, Vector3 hitDirection, GameNetcodeStuff.PlayerControllerB playerWhoHit, bool playHitSFX, int hitID = -1) {
		// Any other hit, including an empty hand, returns false and leaves the tree.
		if(playerWhoHit.isHoldingObject && playerWhoHit.currentlyHeldObjectServer.TryGetComponent(out Ingredient ingredient) && ingredient.tool == 2) {
			RoundManager.Instance.DestroyTreeOnLocalClient(transform.position);
			// Each drop has its own one-in-two chance, since Range returns 0 or 1, and spawns
			// three units above the tree.
			if (Random.Range(0, 2) == 0) GlobalSpawner.Instance.SpawnItemServerRpc(3, transform.position.x, transform.position.y + 3, transform.position.z);
			if (Random.Range(0, 2) == 0) GlobalSpawner.Instance.SpawnItemServerRpc(8, transform.position.x, transform.position.y + 3, transform.position.z);
			return true;
		}
		return false;
	}
}
