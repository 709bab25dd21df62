/*
 * Adds remote-control navigation to the color slider through two invisible selectable views, one
 * covering the whole slider and one following the handle. Submit on the slider selects the handle,
 * where the Horizontal or Vertical axis moves the value, and Submit or escape on the handle
 * returns selection to the slider. SetupNavigation registers both with a UINavigation, gives the
 * handle node no neighbours and returns the slider node for the caller to link.
 */
using System.Linq;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using Sydenor.Utils;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI.Events;

namespace Sydenor.UI.Common
{
	public class UIColorSliderAppleTv : UIColorSlider, IEscapeHandler
	{
		public Selectable SliderSelectable { get; private set; }
		public Selectable HandleSelectable { get; private set; }

		Node handleNode;
		Node sliderNode;

		bool IsSliderSelected
		{
			get => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == SliderSelectable.gameObject;
		}

		bool IsHandleSelected
		{
			get => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == HandleSelectable.gameObject;
		}

		/// <summary>
		/// Reports escape as blocked while the handle is selected; OnEscape then moves selection
		/// back to the slider.
		/// </summary>
		public bool BlockEscape => IsHandleSelected;

		UIView dummySliderView;
		UIView dummyHandleView;

		protected override void Initialize()
		{
			base.Initialize();

			dummySliderView = UIView.Create<UIView>(transform);
			dummySliderView.name = "dummySliderView";
			SliderSelectable = dummySliderView.AddComponent<Selectable>();

			dummyHandleView = UIView.Create<UIView>(transform);
			dummyHandleView.name = "dummyHandleView";
			HandleSelectable = dummyHandleView.AddComponent<Selectable>();

			OnValueChanged.AddListener(AdjustDummyViewPosition);
		}

		public Node SetupNavigation(UINavigation navigation)
		{
			handleNode = navigation.Add(HandleSelectable);
			sliderNode = navigation.Add(SliderSelectable);

			// With all four links null the handle has no direction to leave by, so only Submit or
			// escape moves selection away.
			handleNode.Left(null).Right(null).Down(null).Up(null);

			return sliderNode;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			dummySliderView.Size = Size;
			if (Horizontal)
			{
				// The selectable slider area is longer than the slider by one handle size along
				// the slide axis.
				dummySliderView.Width += HandleSize;
			}
			else
			{
				dummySliderView.Height += HandleSize;
			}
			dummySliderView.Center = Size / 2;

			float radius = HandleSize;
			dummyHandleView.Size = new Vector2(radius, radius);
			dummyHandleView.SetCornerRadius(radius / 2);

			dummySliderView.SetCornerRadius(radius / 2f);
		}

		void AdjustDummyViewPosition(float sliderValue)
		{
			if (Horizontal)
			{
				// Follows Value along the slide area, offset by half the dot; it runs only when
				// the value changes.
				dummyHandleView.CenterX = HandleSlideAreaLength * sliderValue + handleColorDot.Width / 2;
				dummyHandleView.CenterY = Height / 2;
			}
			else
			{
				dummyHandleView.CenterX = Width / 2;
				dummyHandleView.CenterY = HandleSlideAreaLength * sliderValue + handleColorDot.Height / 2;
			}
		}

		protected override void Update()
		{
			base.Update();

			if (IsSliderSelected)
			{
				if (Input.GetButtonDown("Submit"))
				{
					HandleSelectable.Select();
				}
				// Returning here keeps the same Submit press from reaching the handle branch and
				// selecting the slider again in this frame.
				return;
			}

			if (IsHandleSelected)
			{
				if (Input.GetButtonDown("Submit"))
				{
					SliderSelectable.Select();
					return;
				}

				//Handle sliding with remote
				float axisInputValue = Input.GetAxis(Horizontal ? "Horizontal" : "Vertical") * Time.deltaTime * 0.25f;
				Value = Mathf.Clamp01(Value + (Horizontal ? axisInputValue : -axisInputValue));
			}
		}

		void IEscapeHandler.OnEscape()
		{
			if (IsHandleSelected)
			{
				SliderSelectable.Select();
			}
		}
	}
}
