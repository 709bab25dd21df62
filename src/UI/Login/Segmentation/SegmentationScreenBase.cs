/*
 * Base of a one-question-per-page form: a vertical page view holds a question view per question,
 * under a header with a question counter, a back arrow and a skip button. Set builds the pages. An
 * answer or a skip is reported to the controller added in Awake and then advances the page. Past
 * the last page the controller leaves the screen. Subclasses supply the question view and may
 * extend PageChanged.
 */
using System.Collections.Generic;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.Extensions;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class SegmentationScreenBase : BaseScreen
    {
        private const int Inset = 72;
        private const int ButtonIconSize = 18;
        
        private const string IconArrowLeft = "Images/Icons/icon-arrow-left";
        private const string IconArrowRight = "Images/Icons/icon-arrow-right";
        
        private UILabel questionNumberLabel;
        protected UIButton skipButton;
        protected UIButton backButton;

        protected UIPageView questionsPageView;
        
        private SegmentationScreenController controller;

        protected abstract SegmentationQuestionViewBase CreateQuestionView();
        
        protected override void Awake()
        {
            base.Awake();
            // The controller finds this screen with GetComponent on the same object and later
            // calls Set with its questions.
            controller = this.AddComponent<SegmentationScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            CreateBackgroundImage();
            
            questionNumberLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            questionNumberLabel.name = "questionNumberLabel";
            questionNumberLabel.Color = Colors.LightGray;
            
            skipButton = ButtonFactory.CreateTransparent(transform, I18n.Other.Get("skip").ToUpper(),
                Resources.Load<Sprite>(IconArrowRight));
            skipButton.name = "skipButton";
            skipButton.IconPosition = IconPosition.Right;
            skipButton.Image.Color = Colors.White60;
            skipButton.Image.Size = new Vector2(ButtonIconSize, ButtonIconSize);
            skipButton.OnClick.AddListener(SkipQuestion);

            questionsPageView = UIRect.Create<UIPageView>(transform);
            questionsPageView.name = "questionsPageView";
            questionsPageView.OnCurrentPageChanged.AddListener(_ => PageChanged());
            questionsPageView.Horizontal = false;

            backButton = ButtonFactory.CreateTransparent(transform, string.Empty, Resources.Load<Sprite>(IconArrowLeft),
                ButtonSize.Plain, ButtonStyle.Round);
            backButton.name = "backButton";
            backButton.Image.Color = Colors.White60;
            backButton.Image.Size = new Vector2(ButtonIconSize, ButtonIconSize);
            backButton.OnClick.AddListener(questionsPageView.ShowPreviousPage);
        }

        public void Set(List<FormQuestion> questions)
        {
            // A null or empty list leaves the page view empty and the counter label unset.
            if (questions.IsNullOrEmpty())
                return;
            
            foreach (var question in questions)
            {
                var questionView = CreateQuestionView();
                questionView.name = "questionView";
                questionView.Set(question);
                questionView.AnswerSelected = (q, answerIdx) =>
                {
                    // Selections are ignored while the page view is not still, so a tap during a
                    // page transition neither records an answer nor advances a second time.
                    if(!questionsPageView.IsStill)
                        return;
                    
                    controller.QuestionAnswered(q, answerIdx);
                    NextQuestion();
                };
                questionsPageView.AddPage(questionView);
            }

            PageChanged();
        }

        protected virtual void PageChanged()
        {
            // For example, index 1 of 2 pages shows the localized word for question in upper case,
            // then 2/2.
            questionNumberLabel.Text = $"{I18n.Other.Get("question").ToUpper()} " +
                                      $"{questionsPageView.CurrentPage + 1}/{questionsPageView.PageCount}";
            backButton.Hidden = questionsPageView.CurrentPage == 0;
            // The label text and its width change, so layout is redone to resize the label and
            // re-place the back button beside it.
            NeedsLayoutChildren = true;
        }

        private void SkipQuestion()
        {
            controller.QuestionSkipped(questionsPageView.CurrentPage);
            NextQuestion();
        }

        private void NextQuestion()
        {
            // Finishes instead of advancing when the current page is the last. With 2 pages on
            // index 1, 1 + 1 < 2 is false, so the controller sends the answers and leaves the
            // screen.
            if (!(questionsPageView.CurrentPage + 1 < questionsPageView.PageCount))
            {
                controller.GoToTrainerConnection();
                return;
            }
            
            questionsPageView.ShowNextPage();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            Vector2 questionLabelSize = questionNumberLabel.GetTrimmedSize();
            questionNumberLabel.Size = new Vector2(questionLabelSize.x, 19f);
            questionNumberLabel.Position = new Vector2(Inset, Inset);
            
            backButton.CenterY = questionNumberLabel.CenterY;
            // Half of the button's width beyond its label is added back, so the visible arrow, not
            // the button frame, ends 16 pixels left of the label; the skip button gets the same
            // correction against the right inset.
            backButton.Right = questionNumberLabel.Left - 16f + (backButton.Width - backButton.Label.Width) / 2f;
        
            skipButton.CenterY = questionNumberLabel.CenterY;
            skipButton.Right = Width - Inset + (skipButton.Width - skipButton.Label.Width) / 2f;

            questionsPageView.Width = Width;
            // The page view spans the full width below a fixed 112-pixel header band that holds
            // the label and buttons.
            questionsPageView.Height = Height - 112f;
            questionsPageView.Top = 112f;
        }
    }
}
