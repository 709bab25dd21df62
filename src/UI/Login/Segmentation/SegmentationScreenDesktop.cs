/*
 * Desktop variant of the segmentation screen that adds directional focus navigation over its
 * buttons. The navigation is rebuilt after every page change because each page has its own answer
 * buttons.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Extensions;
using PeldaRia.UI;
using UnityEngine.UI;
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Login.Segmentation
{
    public class SegmentationScreenDesktop : SegmentationScreenBase
    {
        private UINavigation navigation;

        protected override SegmentationQuestionViewBase CreateQuestionView()
        {
            return UIRect.Create<SegmentationQuestionViewDesktop>(); 
        }

        protected override void Initialize()
        {
            base.Initialize();
            navigation = this.AddComponent<UINavigation>();
            navigation.UseScrollViewHack = false;
        }

        protected override void PageChanged()
        {
            base.PageChanged();
            UpdateNavigation();
        }

        private List<Button> GetAnswerButtons(int questionId)
        {
            if (questionsPageView.PageCount == 0)
                return null;
            
            // The value passed in is the current page index.
            var answersPage = questionsPageView.GetPage(questionId) as SegmentationQuestionViewDesktop;

            return answersPage!.AnswerButtons.Select(b => b.ButtonComponent).ToList();
        }

        private void UpdateNavigation()
        {
            navigation.enabled = true;
            // The previous page's nodes and selection are cleared before the new graph is built.
            navigation.Clear();
            navigation.Deselect();

            var skip = navigation.Add(skipButton.ButtonComponent);
            // The back node is left out on the first page, where the button is hidden, and every
            // link to it below is then null.
            var back = backButton.Hidden ? null : navigation.Add(backButton.ButtonComponent);

            var buttons = new List<Node>();
            GetAnswerButtons(questionsPageView.CurrentPage).ForEach(b => buttons.Add(navigation.Add(b)));

            // Focus starts on the first answer, or on skip when the page has no answers.
            navigation.Default = buttons.FirstOrDefault() ?? skip;

            skip.Down(buttons.FirstOrDefault()).Up(buttons.LastOrDefault()).Left(back);
            
            back?.Right(skip).Down(buttons.FirstOrDefault());

            for (int i = 0; i < buttons.Count; i++)
            {
                // Up and down wrap through skip, and skip links down to the first answer and up to
                // the last. With three answers the cycle is skip, A1, A2, A3, skip.
                Node downNode(int buttonIndex) => buttonIndex + 1 >= buttons.Count ? skip : buttons[buttonIndex + 1];
                Node upNode(int buttonIndex) => buttonIndex == 0 ? skip : buttons[buttonIndex - 1];

                buttons[i].Up(upNode(i)).Down(downNode(i));
            }

            navigation.UpdateTopology();
        }
    }
}
