/*
 * Mobile variant that fills the question view with mobile-sized answer buttons.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public class SegmentationQuestionViewMobile : SegmentationQuestionViewBase
    {
        protected override AnswerButtonBase CreateAnswerButton(Transform parent)
        {
            return UIRect.Create<AnswerButtonMobile>(parent);
        }
    }
}
