/*
 * Holds per-object crafting data: ingredient IDs, a consumable flag and one tool ID, which -1
 * leaves unset and which Awake may pick at random.
 */
namespace TellaVex
{
    using System.Collections.Generic;
    using UnityEngine;
    public class Ingredient : MonoBehaviour
    {
        //Some instructions
        public List<short> ingredient = new List<short>();
        public bool consumable = true;
        public short tool = -1;
        public ToolRandom[] toolRandom = new ToolRandom[] { };

        //Random tool assignment
        private void Awake()
        {
            // Random.Range over ints excludes the upper bound, so every entry can be chosen, and
            // its name replaces the scan node header.
            if (toolRandom.Length > 0)
            {
                int chosen = Random.Range(0, toolRandom.Length);
                this.GetComponentInChildren<ScanNodeProperties>().headerText = toolRandom[chosen].toolName;
                tool = (short)toolRandom[chosen].toolID;
            }
        }
    }
}
