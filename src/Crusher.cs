/*
 * Gives this Refine subclass the plug-in's crusher recipes when it spawns on the network.
 */
namespace TellaVex {
    public class Crusher : Refine
    {
        public override void OnNetworkSpawn()
        {
            recipeList = Plugin.crusher;
        }

    }
}
