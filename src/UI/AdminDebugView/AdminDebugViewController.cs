/*
 * Hosts an FPS counter view on this object's RectTransform and places it 220 from the left and 10
 * from the top on creation and on each resize. The F2 key toggles the counter.
 */
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.AdminDebugView
{
    public class AdminDebugViewController : MonoBehaviourWithLog
    {
        private RectTransform rectTransform;
        protected float Width => rectTransform.rect.size.x;
        protected float Height => rectTransform.rect.size.y;

        private FpsView fpsView;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            fpsView = UIRect.Create<FpsView>(transform);

            LayoutAdminDebugView();
        }

        private void Update()
        {
            // F2 is checked on key release, so one press toggles once.
            if (Input.GetKeyUp(KeyCode.F2))
            {
                fpsView.Active = !fpsView.Active;
            }
        }

        private void OnRectTransformDimensionsChange()
        {
            LayoutAdminDebugView();
        }

        private void LayoutAdminDebugView()
        {
            fpsView.Left = 220;
            fpsView.Top = 10;
        }
    }
}
