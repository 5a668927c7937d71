/*
 * A networked pile that stores many copies of one item as just a count and a summed scrap value.
 * Interacting either deposits the held matching item or takes one out worth the average value.
 * Every change goes from a client to a server RPC, which checks it and then broadcasts a client
 * RPC so each peer updates its count, value, visuals and hover text. The host loads the count and
 * value from the save file in Start and registers the stack in a static list; non-hosts ask the
 * server for a sync instead.
 */
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace TellaVex;

public class Stack : NetworkBehaviour {

	public Item item;

	[SerializeField] private short ingredientID;

	[SerializeField] private InteractTrigger trigger;

	[SerializeField] private GameObject[] stackVisual;

	/// <summary>
	/// Filled only on the host: Start adds the stack and OnDestroy removes it.
	/// </summary>
	internal static List<Stack> stacks = [];

	private uint size = 0;

	private uint value = 0;

	public void Interact(PlayerControllerB player) {
		// Deposit when the held item is this stack's item, or carries an Ingredient whose list
		// contains ingredientID, and the count is not at its maximum; otherwise try to take one
		// out.
		if(player.isHoldingObject && (player.currentlyHeldObjectServer.itemProperties == item || player.currentlyHeldObjectServer.TryGetComponent(out Ingredient ingredient) && ingredient.ingredient.Contains(ingredientID)) && size != uint.MaxValue) {
			AddServerRpc(player.currentlyHeldObjectServer.scrapValue);
			player.DespawnHeldObject();
			return;
		}
		else if(size != 0 && player.FirstEmptyItemSlot() != -1) {
			// Passes the average value, for example 100 over 3 items gives 33, though the server
			// recomputes it.
			GrabServerRpc(player.NetworkObject, (int)(value / size));
		}
		return;
	}

	[ServerRpc(RequireOwnership = false)]
	private void AddServerRpc(int valAdd) {
		// The server drops negative values and full stacks before broadcasting the change.
		if(valAdd < 0 || size == uint.MaxValue) return;
		AddClientRpc(valAdd);
	}

	[ClientRpc]
	private void AddClientRpc(int valAdd) {
		size++;
		value = Math.Min(value + (uint)valAdd, uint.MaxValue);
		// Turns on the first size visuals and hides the rest; with four visuals and size 2,
		// entries 0 and 1 show. Above the visual count nothing is refreshed.
		if(size <= stackVisual.Length) for(int v = 0; v < stackVisual.Length; v++) {
			if (v >= size) {
				stackVisual[v].SetActive(false);
				continue;
			}
			stackVisual[v].SetActive(true);
		}
		trigger.hoverTip = $"Add or Take : [LMB]\n{item.itemName} : {size}\nValue : {value}";
	}

	[ServerRpc(RequireOwnership = false)]
	private void GrabServerRpc(NetworkObjectReference netPlayerRef, int valSub) {
		if(size == 0) return;
		// Recomputed from the server's own totals; with 100 over 3, the item takes 33 and 67
		// remains for two.
		valSub = (int)(value / size);
		// The new item is spawned as a child of the stack at its position.
		NetworkObject spawned = Instantiate(item.spawnPrefab, transform.position, transform.rotation, transform).GetComponent<NetworkObject>();
		spawned.Spawn(false);
		
		if(netPlayerRef.TryGet(out NetworkObject netRef)) {
			PlayerControllerB player = netRef.GetComponent<PlayerControllerB>();
			player.GrabObjectClientRpc(true, spawned);
			spawned.GetComponent<GrabbableObject>().ChangeOwnershipOfPropServerRpc(player.actualClientId);
			GrabClientRpc(spawned, valSub, player.actualClientId);
			return;
		}
	}

	[ClientRpc]
	private void GrabClientRpc(NetworkObjectReference netObjRef, int valSub, ulong id) {
		netObjRef.TryGet(out NetworkObject netRef);
		netRef.GetComponent<GrabbableObject>().SetScrapValue(valSub);
		size--;
		value -= (uint)valSub;
		if(size <= stackVisual.Length) for(int v = 0; v < stackVisual.Length; v++) {
			if (v >= size) {
				stackVisual[v].SetActive(false);
				continue;
			}
			stackVisual[v].SetActive(true);
		}
		trigger.hoverTip = $"Add or Take : [LMB]\n{item.itemName} : {size}\nValue : {value}";
		// Resets the scale after the item was parented under the stack.
		netRef.transform.localScale = Vector3.one;
		// Only the client that asked for the item finishes the pickup locally.
		if(GameNetworkManager.Instance.localPlayerController.actualClientId != id) return;
		GrabbableObject grabbableObject = netRef.GetComponent<GrabbableObject>();
		PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
		// Adds the item's weight minus one, clamped to between 0 and 10.
		player.carryWeight += Mathf.Clamp(item.weight - 1f, 0f, 10f);
		grabbableObject.heldByPlayerOnServer = true;
		grabbableObject.parentObject = player.localItemHolder;
		grabbableObject.GrabItemOnClient();
	}

	[ServerRpc(RequireOwnership = false)]
	private void SyncServerRpc() {
		SyncClientRpc(size, value);
	}

	[ClientRpc]
	private void SyncClientRpc(uint sizeEq, uint valEq) {
		// Takes the server's values as they are and refreshes every visual with no size check.
		size = sizeEq;
		value = valEq;
		for(int v = 0; v < stackVisual.Length; v++) {
			if (v >= size) {
				stackVisual[v].SetActive(false);
				continue;
			}
			stackVisual[v].SetActive(true);
		}
		trigger.hoverTip = $"Add or Take : [LMB]\n{item.itemName} : {size}\nValue : {value}";
	}

	/// <summary>
	/// Stores the count under the item name and the value under the name plus "Value"; errors are
	/// logged, not thrown.
	/// </summary>
	internal void Save() {
		try {
			ES3.Save(item.name, size, GameNetworkManager.Instance.currentSaveFileName);
			ES3.Save(item.name + "Value", value, GameNetworkManager.Instance.currentSaveFileName);
		} catch {
			Plugin.mls.LogError("Issue while saving Lorrolor Crafting Progression Core for " + item.itemName + " stack! Aborting to prevent save break.");
			return;
		}
	}

	void Start() {
		// Clients only request the host's state; missing save keys leave the count and value at
		// zero.
		if(!GameNetworkManager.Instance.isHostingGame) {
			SyncServerRpc();
			return;
		}
		stacks.Add(this);
		try {
			if(ES3.KeyExists(item.name, GameNetworkManager.Instance.currentSaveFileName)) size = ES3.Load<uint>(item.name, GameNetworkManager.Instance.currentSaveFileName);
			if(ES3.KeyExists(item.name + "Value", GameNetworkManager.Instance.currentSaveFileName)) value = ES3.Load<uint>(item.name + "Value", GameNetworkManager.Instance.currentSaveFileName);
			SyncServerRpc();
		} catch { Plugin.mls.LogError("Issue while loading Lorrolor Crafting Progression Core for " + item.name + " stack! Aborting to prevent save break."); }
	}

	public override void OnDestroy() {
		base.OnDestroy();
		// Only the host removes the stack, matching where Start adds it.
		if(!GameNetworkManager.Instance.isHostingGame) return;
		stacks.Remove(this);
	}

}
