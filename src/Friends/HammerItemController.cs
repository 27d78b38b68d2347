/*
 * Finds the scene's birdhouse and hammer once in Awake and exposes them; if no such object exists,
 * FindObjectOfType returns null and the property stays null.
 */
using UnityEngine;

// ========================================================================== //

namespace Friends
{
    namespace Birdhouse
    {
        public class HammerItemController : ActivityItemController
        {
            public BirdhouseController Birdhouse { get; set; }

            public HammerItem Hammer { get; set; }

// -------------------------------------------------------------------------- //

            private void Awake()
            {
                Birdhouse = FindObjectOfType(typeof(BirdhouseController)) as BirdhouseController;
                Hammer = FindObjectOfType(typeof(HammerItem)) as HammerItem;
            }
        }
    }
}
