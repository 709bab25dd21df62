/*
 * Serves as the base for highlight views that UINavigation moves over the focused control; each is
 * created as a child of the UINavigation, which GetNavigation reads back through the parent
 * transform. It ignores raycasts so clicks reach the control below.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
	public abstract class UINavigationContainer : UIView
	{
		public abstract void UpdateCornerRadius(UIView item = null);

		protected override void Initialize()
		{
			base.Initialize();
			RaycastTarget = false;
		}

		protected UINavigation GetNavigation()
		{
			Transform parent = transform.parent;
			if (!parent)
			{
				return null;
			}
			return parent.GetComponent<UINavigation>();
		}

		public virtual UIRect TargetUIItem()
		{
			return GetNavigation().Selected?.Rect;
		}

		protected virtual Vector4 GetCornerRadius(UIView item = null)
		{
			// The corner radius is scaled by the horizontal scale only, so a radius of 8 at scale
			// 1.5 gives 12.
			UIView item_ = (item != null ? item : TargetUIItem()) as UIView;
			if (item_ != null)
			{
				return item_.CornerRadius * item_.Scale.x;
			}
			if (item != null)
			{
				return item.CornerRadius * item.Scale.x;
			}
			return Vector4.zero;
		}

		public virtual bool BeforeContainerMove(Node node)
		{
			UpdateCornerRadius();
			return true;
		}

		/// <summary>
		/// Allow additional initialization steps after it has been added to the UINavigation
		/// </summary>
		public virtual void InitSubItems(Node node) { }

		public virtual bool Animate { get; } = true;
	}
}
