/*
 * Defines the tile used in the category list: a list item that wraps a CategoryView, a rounded
 * button with a logo loaded from a URL and the category name over its bottom edge. The logo is
 * tinted yellow when the tile is selected and white otherwise, and the item centers the tile
 * across its own width.
 */
using Sydenor.Backend.Category;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Caliburn.Micro;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.ChangeRoute.Categories {
	public class CategoryListViewItem : UIListViewItem {
		public CategoryView CategoryView { get; private set; }
		
		/// <summary>
		/// The list treats the inner button as this item's selectable.
		/// </summary>
		public override Selectable SelectableComponent => CategoryView.ButtonComponent;
		
		protected override void Initialize()
		{
			base.Initialize();
			
			CategoryView = UIRect.Create<CategoryView>(transform);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			CategoryView.Height = Height;
			// The tile takes the item's full height and is centered across its width, so wider
			// items leave equal gaps on both sides.
			CategoryView.CenterX = Width * 0.5f;
		}
	}

	public class CategoryView : UIButton {
		private UICachedRawImageView backgroundImageView;
		
		private bool selected;
		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				selected = value;
				// The setter uses backgroundImageView, so the image must exist first; Initialize
				// creates it before setting Selected.
				backgroundImageView.Color = selected ? Colors.Yellow : Colors.White;
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			AddComponent<MouseOverPointer>();
			SetCornerRadius(16);
			MaskChildren = true;
			
			backgroundImageView = UIRect.Create<UICachedRawImageView>(transform, "backgroundImageView");
			
			Factories.LabelFactory.SetStyle(Label, 16);
			Label.Color = Colors.Black;
			// The label exists before the image is created, so it is moved to last sibling to be
			// drawn on top of the image.
			Label.transform.SetAsLastSibling();
			Label.Height = 19;
			Label.VerticalAlignment = TMPro.VerticalAlignmentOptions.Bottom;
			
			Selected = false;
		}

		public void SetCategoryName(string categoryName)
		{
			Label.Text = categoryName;
			Label.TrimSize();
			// TrimSize changes the label size, so layout is flagged to center the label again.
			NeedsLayoutChildren = true;
		}

		public void SetCategoryLogo(string url)
		{
			backgroundImageView.Url = url;
		}
		
		protected override void LayoutChildren() {			
			base.LayoutChildren();

			backgroundImageView.Size = Size;
			backgroundImageView.Position = new Vector2(0, 0);
			
			Label.CenterX = Width * 0.5f;
			// Puts the label's bottom edge 5 units away from the tile's height.
			Label.Bottom = Height - 5;
		}
	}
}
