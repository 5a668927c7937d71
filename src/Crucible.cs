/*
 * Sets the inherited recipe list to the plug-in's crucible recipes when it spawns on the network.
 */
namespace TellaVex {
    public class Crucible : Crafter
    {
        public override void OnNetworkSpawn()
        {
            recipeList = Plugin.crucible;
        }

    }
}
