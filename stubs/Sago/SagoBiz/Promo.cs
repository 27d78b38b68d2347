// Replacement of the maker's framework (SagoBiz.Promo), written from the game's callers.
using UnityEngine;

namespace SagoBiz {
    // The promotions below the Controller.
    public class Promo : MonoBehaviour {
        public GameObject Content;
    }
}
