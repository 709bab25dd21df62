/*
 * Paints the attached UIButton's background black when the store's AB_ALTERED_BUTTON flag is true
 * (default false); with no UIButton nothing changes.
 */
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor.ABTesting.Variations {
    public class ButtonVariation : ABTestingVariationBase {
        
        private UIButton button;
        
        public override void Apply() {
            button = GetComponent<UIButton>();
            if (Store.GetBool("AB_ALTERED_BUTTON", false) && button != null) {
                button.BackgroundColor = Color.black;
            }
        }
    }
}
