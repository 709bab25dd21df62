/*
 * A button that shows a translucent white background while the pointer hovers over it and a clear
 * background once the pointer leaves, each applied after the base class has handled the event.
 */
using PeldaRia.UI;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.Common
{
    public class UIIconButton : UIButton
    {
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            BackgroundColor = Colors.Workouts.White24;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            BackgroundColor = Colors.Clear;
        }
    }
}
