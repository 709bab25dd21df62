/*
 * Creates scrollbars with a faint track, a lighter handle and rounded ends.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;

namespace Sydenor.UI.Factories
{
	public static class ScrollbarFactory
	{
		public const float ScrollbarThickness = 6;

		public static UIScrollbar Create(UnityEngine.Transform parent)
		{
			var scrollbar = UIRect.Create<UIScrollbar>(parent);
			scrollbar.Thickness = ScrollbarThickness;
			SetStyle(scrollbar);
			scrollbar.AddComponent<MouseOverPointer>();
			return scrollbar;
		}
		
		public static void SetStyle(UIScrollbar scrollbar)
		{
			// A null bar is skipped, so a scroll view with only one scrollbar can still be styled.
			if (scrollbar == null)
				return;

			// Half the thickness rounds the ends fully; the default thickness of 6 gives a radius
			// of 3. Thickness must therefore be set before this runs.
			float cornerRadius = scrollbar.Thickness / 2f;

			scrollbar.BackgroundColor = Colors.White5;
			scrollbar.SetCornerRadius(cornerRadius);

			scrollbar.Handle.BackgroundColor = Colors.White20;
			scrollbar.Handle.SetCornerRadius(cornerRadius);
		}
	}
}
