using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// A row of a list. Items with a RecycleId go back to the list's pool when they scroll out of
    /// sight and are handed out again by GetRecycledItem; other items are destroyed then when
    /// AutoDestroy is set. A click or submit on the item selects its row.
    /// </summary>
    public class UIListViewItem : UIView, IPointerClickHandler, ISubmitHandler
    {
        private Selectable selectable;

        public string RecycleId { get; set; }

        public bool AutoDestroy { get; set; }

        /// <summary>
        /// A one-pixel line along the item's bottom edge.
        /// </summary>
        public UIView Separator { get; private set; }

        /// <summary>
        /// What keyboard and controller navigation moves to for this item.
        /// </summary>
        public virtual Selectable SelectableComponent
        {
            get
            {
                if (selectable == null)
                {
                    selectable = GetComponent<Selectable>() ?? gameObject.AddComponent<Selectable>();
                }

                return selectable;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Select();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Select();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Separator = Create<UIView>(transform, "Separator");
            Separator.BackgroundColor = new Color(1, 1, 1, 0.1f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Separator.SetAsLastSibling();
            Separator.Size = new Vector2(Width, 1);
            Separator.Position = new Vector2(0, Height - 1);
        }

        /// <summary>
        /// Selects this row in the list it sits in, as a click on it does.
        /// </summary>
        public void Select()
        {
            var listView = GetComponentInParent<UIListView>();
            if (listView != null)
            {
                listView.ItemClicked(this);
            }
        }
    }
}
