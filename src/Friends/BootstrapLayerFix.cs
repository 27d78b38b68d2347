/*
 * When a SagoBiz controller exists, this puts the Artboards of its Parents and Promo content on
 * the "SagoBiz.Parents" layer, skipping either one that has no Artboard.
 */
using UnityEngine;

namespace Friends {
	public class BootstrapLayerFix : MonoBehaviour {
		
		// Use this for initialization
		void Start () {
			if(SagoBiz.Controller.Instance) {
				SagoLayout.Artboard parentArtboard = SagoBiz.Controller.Instance.Parents.Content.GetComponent<SagoLayout.Artboard>();
				if(parentArtboard) {
					parentArtboard.Layer = LayerMask.NameToLayer("SagoBiz.Parents");
				}
				SagoLayout.Artboard promoArtboard = SagoBiz.Controller.Instance.Promo.Content.GetComponent<SagoLayout.Artboard>();
				if(promoArtboard) {
					promoArtboard.Layer = LayerMask.NameToLayer("SagoBiz.Parents");
				}
			}
		}
	}
}
