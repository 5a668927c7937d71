/*
 * A SaveCrafter that, on network spawn, loads recipes from Plugin.workbench and registers itself
 * with SavePatches.
 */
namespace TellaVex;

public class Workbench : SaveCrafter {

	public override void OnNetworkSpawn()
	{
		recipeList = Plugin.workbench;
		SavePatches.workbench = this;
	}
}
