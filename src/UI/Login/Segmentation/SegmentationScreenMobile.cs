/*
 * Mobile variant of the segmentation screen whose pages use the mobile question view.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Login.Segmentation
{
    public class SegmentationScreenMobile : SegmentationScreenBase
    {
        protected override SegmentationQuestionViewBase CreateQuestionView()
        {
            return UIRect.Create<SegmentationQuestionViewMobile>(); 
        }
    }
}
