// Replacement of the maker's framework (SagoBiz.Parents), written from the game's callers.
using UnityEngine;

namespace SagoBiz {
    // The parents' section below the Controller.
    public class Parents : MonoBehaviour {
        public GameObject Content;
    }
}
