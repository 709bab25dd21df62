/*
 * Builds a check box from a Background square with a Checkmark inside it and a Label beside it,
 * and ties IsOn to a Unity Toggle component that takes clicks. IsOn shows or hides the checkmark
 * and raises OnValueChanged only on a real change. Text and Space mark layout, and LayoutChildren
 * centres box and label vertically.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A check box: a Background square with a Checkmark shown while IsOn, and a Label Space to its
    /// right. A click flips IsOn and raises OnValueChanged.
    /// </summary>
    public class UIToggle : UIView
    {
        private bool isOn;
        private float space = 10;

        public UIView Background { get; private set; }

        public UIView Checkmark { get; private set; }

        public UILabel Label { get; private set; }

        public Toggle ToggleComponent { get; private set; }

        public UnityEvent<bool> OnValueChanged { get; } = new UnityEvent<bool>();

        public bool IsOn
        {
            get => isOn;
            set
            {
                // An unchanged value returns early, so the component's callback repeating a value
                // raises no second event.
                if (isOn == value)
                {
                    return;
                }

                isOn = value;
                Checkmark.Active = value;
                OnValueChanged.Invoke(value);
            }
        }

        public string Text
        {
            get => Label.Text;
            set
            {
                Label.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public float Space
        {
            get => space;
            set
            {
                space = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Sizes the toggle to its box, the gap and its trimmed label.
        /// </summary>
        public void TrimSize()
        {
            Label.TrimSize();
            // Width is box plus gap plus label, and height is the taller of the two: a 20 box,
            // Space 10 and a 60 label give 90.
            Size = new Vector2(Background.Width + Space + Label.Width, Mathf.Max(Background.Height, Label.Height));
        }

        protected override void Initialize()
        {
            base.Initialize();
            ToggleComponent = GetComponent<Toggle>() ?? gameObject.AddComponent<Toggle>();
            // Clicks on the component reach IsOn, which updates the checkmark and raises
            // OnValueChanged.
            ToggleComponent.onValueChanged.AddListener(value => IsOn = value);
            Background = Create<UIView>(transform, "Background");
            Checkmark = Create<UIView>(Background.transform, "Checkmark");
            // Starts hidden to match isOn starting false.
            Checkmark.Active = false;
            Label = Create<UILabel>(transform, "Label");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Background.Left = 0;
            Background.CenterY = Height / 2;
            Checkmark.Center = Background.Size / 2;
            // The label begins Space past the box's right edge, and both are centred on half the
            // toggle's height.
            Label.Left = Background.Right + Space;
            Label.CenterY = Height / 2;
        }
    }
}
