/*
 * Desktop variant that fills the question view with desktop-sized answer buttons.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public class SegmentationQuestionViewDesktop : SegmentationQuestionViewBase
    {
        protected override AnswerButtonBase CreateAnswerButton(Transform parent)
        {
            return UIRect.Create<AnswerButtonDesktop>(parent);
        }
    }
}
