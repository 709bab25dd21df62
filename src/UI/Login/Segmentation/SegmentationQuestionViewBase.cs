/*
 * Shows one onboarding question as a white, auto-sized title with one answer button per answer
 * stacked beneath it. Set creates the buttons through the subclass factory, fills in each one, and
 * binds each click to AnswerSelected with that button's question and answer. LayoutChildren sizes
 * the title and stacks the buttons with 16-pixel gaps, each one as wide as the space between the
 * side insets.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class SegmentationQuestionViewBase : UIRect
    {
        private const int SideInset = 72;
        
        /// <summary>
        /// May be null. Clicks then do nothing because of the null-conditional invoke.
        /// </summary>
        public Action<FormQuestion, FormAnswer> AnswerSelected { get; set; }
        public List<AnswerButtonBase> AnswerButtons { get; } = new List<AnswerButtonBase>();

        private UILabel questionLabel;

        protected abstract AnswerButtonBase CreateAnswerButton(Transform parent);

        protected override void Initialize()
        {
            base.Initialize();

            questionLabel = LabelFactory.Create(transform, 40, Fonts.WorkSansBlack);
            questionLabel.name = "questionLabel";
            questionLabel.Color = Colors.White;
            questionLabel.Alignment = TextAnchor.MiddleLeft;
            questionLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            questionLabel.EnableAutoSizing = true;
            questionLabel.FontSizeMax = 40;
        }

        public void Set(FormQuestion question)
        {
            questionLabel.Text = question.Text;
            
            // Each call appends new buttons to AnswerButtons and never removes the existing ones.
            foreach (var answer in question.Answers)
            {
                var button = CreateAnswerButton(transform);
                button.Set(answer.IconPath, answer.Text);
                AnswerButtons.Add(button);
                
                RegisterAnswerButtonAction(button, question, answer);
            }
            
            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title is fixed at 96 pixels high. Its Top is never set here, so it stays at
            // whatever position it already has.
            questionLabel.Size = new Vector2(Width - SideInset * 2, 96);
            questionLabel.Left = SideInset;
            
            // If the title spans 0 to 96, the first button starts at 152. A desktop button is 80
            // high, so the second one starts at 152 + 80 + 16 = 248.
            float answerTop = questionLabel.Bottom + 56;
            foreach (var answerButton in AnswerButtons)
            {
                answerButton.Width = Width - SideInset * 2;
                answerButton.Top = answerTop;
                answerButton.CenterX = Width / 2;
                answerTop = answerButton.Bottom + 16;
            }
        }
        
        /// <summary>
        /// Doing this in a method gives each listener its own copy of the question and answer
        /// arguments from that call.
        /// </summary>
        private void RegisterAnswerButtonAction(UIButton button, FormQuestion question, FormAnswer answer)
        {
            button.OnClick.AddListener(() =>
            {
                AnswerSelected?.Invoke(question, answer);
            });
        }
    }
}
