/*
 * Shows a detail label with an 18×18 icon button placed 11 units right of the text's trimmed edge
 * and aligned to its top. The button and its one click listener are created once in Initialize.
 * SetContent swaps the icon, loaded from Resources, and the action that listener runs. It also
 * marks the layout dirty, so the button follows the new text width.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout {

    public class WorkoutDetailLabelButtonView : WorkoutDetailLabelView {
        public UIIconButton Button { get; private set; }

        private const int Spacing = 11;
        private static Vector2 buttonSize = new Vector2(18, 18);
        private System.Action currentButtonAction;

        protected override void Initialize() {
            base.Initialize();

            Button = ButtonFactory.CreateIconButton(transform, null, buttonSize);
            Button.name = "Button";
            Button.OnClick.AddListener(() => currentButtonAction?.Invoke());
        }

        public void SetContent(string text, string buttonIconPath, System.Action buttonAction) {
            SetContent(text);
            SetButton(buttonIconPath, buttonAction);
        }

        public override void SetContent(string text) {
            base.SetContent(text);
            this.NeedsLayoutChildren = true;
        }

        private void SetButton(string iconPath, System.Action action) {
            Button.Icon = Resources.Load<Sprite>(iconPath);
            // The single listener added in Initialize runs only the most recently set action.
            currentButtonAction = action;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // Trimming first makes content.Right the end of the text, and the button's Left is
            // computed from that edge.
            content.TrimSize();

            Button.Top = content.Top;
            Button.Left = content.Right + Spacing;
        }
    }
}
