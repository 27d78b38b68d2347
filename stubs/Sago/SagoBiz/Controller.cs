// Replacement of the maker's framework (SagoBiz.Controller), written from the game's callers.
using UnityEngine;

namespace SagoBiz {
    // The parents' section and promotions (an ad/business service): none exists unless one is created.
    public class Controller : MonoBehaviour {
        private static Controller s_Instance;

        // Instance
        public static Controller Instance {
            get { return s_Instance; }
        }

        // Parents
        public Parents Parents {
            get { return GetComponentInChildren<Parents>(true); }
        }

        // Promo
        public Promo Promo {
            get { return GetComponentInChildren<Promo>(true); }
        }

        // Awake
        private void Awake() {
            if (!s_Instance) {
                s_Instance = this;
            }
        }

        // OnDestroy
        private void OnDestroy() {
            if (ReferenceEquals(s_Instance, this)) {
                s_Instance = null;
            }
        }
    }
}
