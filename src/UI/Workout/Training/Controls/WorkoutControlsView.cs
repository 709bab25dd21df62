/*
 * Holds the five workout control buttons in one vertical column, 64 wide with 24 units between
 * buttons. Initialize creates the buttons through the factory. LayoutChildren stacks them from the
 * top in a fixed order. TrimSize sizes the view to fit its children.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Controls
{
    public class WorkoutControlsView : UIRect
    {
        private const float Spacing = 24;
        private const float ViewWidth = 64;

        public WorkoutControlButton IncreaseResistanceButton { get; private set; }
        public WorkoutControlButton ResetResistanceButton { get; private set; }
        public WorkoutControlButton DecreaseResistanceButton { get; private set; }
        public WorkoutControlButton SkipIntervalButton { get; private set; }
        public WorkoutControlButton PauseTrainingButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            IncreaseResistanceButton = WorkoutControlButtonFactory.CreateIncreaseResistance(transform);
            ResetResistanceButton = WorkoutControlButtonFactory.CreateResetResistance(transform);
            DecreaseResistanceButton = WorkoutControlButtonFactory.CreateDecreaseResistance(transform);
            SkipIntervalButton = WorkoutControlButtonFactory.CreateSkipInterval(transform);
            PauseTrainingButton = WorkoutControlButtonFactory.CreatePause(transform);
        }

        public void TrimSize()
        {
            Width = ViewWidth;
            // Height counts every child transform, using ViewWidth as each button's height. With
            // five buttons this gives 5*64 + 4*24 = 416.
            Height = transform.childCount * ViewWidth + (transform.childCount - 1) * Spacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each button's top follows the previous button's bottom, so the order of these lines
            // sets the on-screen order, whatever the creation order.
            IncreaseResistanceButton.Position = Vector2.zero;
            ResetResistanceButton.Top = IncreaseResistanceButton.Bottom + Spacing;
            DecreaseResistanceButton.Top = ResetResistanceButton.Bottom + Spacing;
            SkipIntervalButton.Top = DecreaseResistanceButton.Bottom + Spacing;
            PauseTrainingButton.Top = SkipIntervalButton.Bottom + Spacing;
        }
    }
}
