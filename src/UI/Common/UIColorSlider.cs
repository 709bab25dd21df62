/*
 * Draws a slider whose background is a color strip, either a smooth gradient or discrete colors,
 * and shows the color under the handle in a dot inside the handle. SetGradient, SetColors and size
 * changes only raise a flag. Update then rebuilds the sampled sliderColors array and the
 * background texture once. sliderColors is assigned only in that rebuild, so ColorValue and the
 * dot can read it only after the first rebuild has run. ColorValue maps Value to an index in
 * sliderColors and back, and each value change recolors the dot and raises ColorChanged.
 */
using PeldaRia.UI;
using UnityEngine;
using System;
using System.Linq;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils;
using Sydenor.Utils;

namespace Sydenor.UI.Common
{
	public class UIColorSlider : UISlider
	{
		/// <summary>
		/// Defaults used until SetGradient or SetColors replaces them; the two arrays pair up by
		/// index.
		/// </summary>
		Color[] sliderKeyColors = { Color.red, Color.green, Color.blue };
		float[] sliderKeyColorsPositions = { 0, 0.5f, 1 };

		/// <summary>
		/// Number of samples taken in gradient mode; in discrete mode one sample per key color is
		/// taken instead.
		/// </summary>
		const int GradientMaxColorCount = 256;

		bool Reverse =>
			Direction == UnityEngine.UI.Slider.Direction.RightToLeft ||
			Direction == UnityEngine.UI.Slider.Direction.TopToBottom;

		public Action<Color> ColorChanged { get; set; }

		protected UIView handleColorDot = null;
		Color[] sliderColors;
		bool useGradient;
		bool needsUpdateBackgroundTexture;

		public float HandleSlideAreaLength => Horizontal ? HandleSlideArea.Width : HandleSlideArea.Height;

		public Color ColorValue
		{
			// Rounds the normalized value to the nearest sample, e.g. 256 samples at Value 0.25
			// gives round(63.75) = 64.
			get => sliderColors[(int)Mathf.Round((sliderColors.Length - 1) * (Reverse ? 1 - Value : Value))];
			set
			{
				// The closest sample becomes the new value, and with no match (-1) Value is left
				// as it was; e.g. index 64 of 256 samples gives 64 / 255, about 0.251.
				int i = sliderColors.IndexOfClosest(value);
				if (i > -1)
				{
					Value = (float)i / (sliderColors.Length - 1);
					if (Reverse)
					{
						Value = 1 - Value;
					}
				}
			}
		}

		public void SetGradient(Color[] keyColors, float[] keyColorsPositions = null)
		{
			// A gradient needs at least two key colors, and when positions are passed there must
			// be exactly one per color.
			if (keyColors.Length < 2)
			{
				throw new ArgumentOutOfRangeException(nameof(keyColors), keyColors.Length, "Minimum length of keyColors argument is 2!");
			}

			if (keyColorsPositions != null && keyColors.Length != keyColorsPositions.Length)
			{
				throw new ArgumentException($"Length of {nameof(keyColors)}:{keyColors.Length}, doesn't match length of {nameof(keyColorsPositions)}:{keyColorsPositions.Length}, length of these arrays must be the same!");
			}

			// The flag defers the sample and texture rebuild to the next Update.
			useGradient = true;
			sliderKeyColors = keyColors;
			if (keyColorsPositions == null)
			{
				keyColorsPositions = Graphics2DUtils.GetUniformGradientLocations(keyColors.Length);
			}
			sliderKeyColorsPositions = keyColorsPositions;

			needsUpdateBackgroundTexture = true;
		}

		public void SetColors(Color[] colors)
		{
			// Discrete mode takes one sample per color, so each color fills its own band of the
			// strip.
			useGradient = false;
			sliderKeyColors = colors;
			sliderKeyColorsPositions = Graphics2DUtils.GetUniformGradientLocations(colors.Length);
			needsUpdateBackgroundTexture = true;
		}

		protected override void Initialize()
		{
			base.Initialize();
			Handle.BackgroundColor = Color.white;
			Handle.AddComponent<MouseOverPointer>();
			Fill.Active = false;

			// The dot is a child of the handle, so it moves with it.
			handleColorDot = UIRect.Create<UIView>(Handle.transform, "handleColorDot");
			handleColorDot.BackgroundColor = Color.black;

			OnValueChanged.AddListener(UpdateColorDot);
		}

		protected override void Update()
		{
			base.Update();
			UpdateBackgroundTextureIfNeeded();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			UpdateHandleSize();
			if (Horizontal)
			{
				// The slide area is the background length minus the dot size, centered on the
				// background; HandleSlideAreaLength, used for the gradient end offsets, is this
				// reduced length.
				HandleSlideArea.Width = Background.Width - handleColorDot.Width;
				HandleSlideArea.CenterX = Background.CenterX;
			}
			else
			{
				HandleSlideArea.Height = Background.Height - handleColorDot.Height;
				HandleSlideArea.CenterY = Background.CenterY;
			}
		}

		protected override void OnRectTransformDimensionsChange()
		{
			base.OnRectTransformDimensionsChange();
			// A size change needs the texture drawn again at the new pixel size.
			needsUpdateBackgroundTexture = true;
		}

		public void UpdateBackgroundTextureIfNeeded()
		{
			if (needsUpdateBackgroundTexture)
			{
				UpdateBackgroundTexture();
			}
		}

		void UpdateColorDot(float handlePosition)
		{
			handlePosition = Mathf.Clamp01(handlePosition);
			// Gradient mode maps into 256 samples and discrete mode into one per key color; e.g.
			// three colors at 0.5 give index 1.
			int colorPosition = (int)Mathf.Round(
				(Reverse ? 1 - handlePosition : handlePosition) *
				(useGradient ? GradientMaxColorCount - 1 : sliderKeyColors.Length - 1)
			);
			handleColorDot.BackgroundColor = sliderColors[colorPosition];
			ColorChanged?.Invoke(handleColorDot.BackgroundColor);
		}

		void UpdateHandleSize()
		{
			float handleSize = HandleSize;
			float handleSizeHalf = handleSize / 2;
			// The dot is BackgroundThickness wide when the handle is thicker than the background,
			// otherwise half the handle size; the corner radii make both dot and handle round.
			handleColorDot.Size = Vector2.one * (handleSize > BackgroundThickness ? BackgroundThickness : handleSizeHalf);
			handleColorDot.Center = Vector2.one * handleSizeHalf;
			handleColorDot.SetCornerRadius(handleColorDot.Width / 2);
			Handle.SetCornerRadius(handleSizeHalf);
		}

		void UpdateBackgroundTexture()
		{
			// The flag is cleared before the zero-length check, so a zero-length area waits for
			// the next size change or Set call.
			needsUpdateBackgroundTexture = false;
			if (HandleSlideAreaLength == 0)
			{
				return;
			}
			// Fraction of the slide area taken by the handle's overhang beyond the dot; e.g.
			// handle 40, dot 20, area 200 gives 10 / 200 = 0.05.
			float handleOffsetNormalized = ((HandleSize - handleColorDot.Width) / 2) / HandleSlideAreaLength;

			// Repeating the end colors at 0 and 1 and moving the first and last key locations
			// inward by that fraction keeps both ends solid; three keys at [0, 0.5, 1] become [0,
			// 0.05, 0.5, 0.95, 1].
			Color[] keyColors = new[] { sliderKeyColors.First() }
				.Concat(sliderKeyColors)
				.Concat(new[] { sliderKeyColors.Last() })
				.ToArray();
			float[] keyLocations = new[] { 0f }
				.Concat(sliderKeyColorsPositions)
				.Concat(new[] { 1f })
				.ToArray();
			keyLocations[1] = handleOffsetNormalized;
			keyLocations[keyLocations.Length - 2] = 1 - handleOffsetNormalized;

			sliderColors = Graphics2DUtils.CreateLinearGradientPixels(useGradient ? GradientMaxColorCount : sliderKeyColors.Length,
				keyColors, keyLocations,
				startValue: 0, endValue: 1);
			// In reversed directions the samples are stored reversed, and the index formulas also
			// use 1 - Value.
			if (Reverse)
			{
				Array.Reverse(sliderColors);
			}

			// Recolors the dot from the new samples before the texture is drawn.
			UpdateColorDot(Value);

			float cornerRadius = BackgroundThickness/2;
			Texture2D texture = UIUtils.CreateTexture2D((int)Mathf.Ceil(Background.Width), (int)Mathf.Ceil(Background.Height), cornerRadius * Vector4.one);
			Color[] pixels = texture.GetPixels();
			int width = texture.width;
			int height = texture.height;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = y * width + x;
					// Integer division maps each pixel column, or row when vertical, onto the
					// samples; with width 300 and three colors, x = 150 gives 450 / 300 = 1, and
					// the index never reaches the sample count.
					int colorIndex = ((Horizontal ? x : y) * (useGradient ? GradientMaxColorCount : sliderKeyColors.Length)) / (Horizontal ? width : height);
					// Alpha is kept from the created texture so its rounded corners stay.
					pixels[i] = new Color(sliderColors[colorIndex].r, sliderColors[colorIndex].g, sliderColors[colorIndex].b, pixels[i].a);
				}
			}
			texture.SetPixels(pixels);
			texture.Apply();
			var oldSprite = Background.BackgroundSprite;
			if (oldSprite != null)
			{
				var oldTexture = oldSprite.texture;
				// Only a previous texture with a negative instance ID is destroyed before the new
				// sprite replaces it.
				if (oldTexture != null && oldTexture.GetInstanceID() < 0)
				{
					// There is a leak caused by dynamically generated sprite
					//https://forum.unity.com/threads/texture2d-createsprite-memory-leak.1067349/
					UnityEngine.Object.Destroy(oldTexture);
				}
			}
			Background.BackgroundSprite = texture.CreateSprite();
		}
	}
}
