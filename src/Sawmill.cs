/*
 * Refine variant that takes its recipe list from Plugin.sawmill on network spawn.
 */
namespace TellaVex {
    public class Sawmill : Refine
    {
        public override void OnNetworkSpawn()
        {
            recipeList = Plugin.sawmill;
        }

    }
}
