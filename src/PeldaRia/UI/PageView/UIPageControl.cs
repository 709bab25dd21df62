using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI.PageView
{
    /// <summary>
    /// A row of PageCount dots, IndicatorSize across and as far apart, centred; the dot of
    /// CurrentPage has ActiveColor, the others InactiveColor.
    /// </summary>
    public class UIPageControl : UIView
    {
        private readonly List<UIView> indicators = new List<UIView>();
        private int pageCount;
        private int currentPage;

        public Color ActiveColor { get; set; } = Color.white;

        public Color InactiveColor { get; set; } = new Color(1, 1, 1, 0.5f);

        public float IndicatorSize { get; set; } = 8;

        public int PageCount
        {
            get => pageCount;
            set
            {
                pageCount = Mathf.Max(0, value);
                NeedsLayoutChildren = true;
            }
        }

        public int CurrentPage
        {
            get => currentPage;
            set
            {
                currentPage = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Whether the dots take input; the control itself only shows the current page.
        /// </summary>
        public bool Interactable { get; set; } = true;

        /// <summary>
        /// Sizes the control to its row of dots.
        /// </summary>
        public void TrimSize()
        {
            Size = new Vector2(Mathf.Max(0, pageCount * IndicatorSize * 2 - IndicatorSize), IndicatorSize);
        }

        /// <summary>
        /// Only the dots take input, while Interactable; the control's own background lets the
        /// pointer through.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            RaycastTarget = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            while (indicators.Count < pageCount)
            {
                indicators.Add(Create<UIView>(transform, "indicator"));
            }

            while (indicators.Count > pageCount)
            {
                Destroy(indicators[indicators.Count - 1].gameObject);
                indicators.RemoveAt(indicators.Count - 1);
            }

            var rowWidth = pageCount * IndicatorSize * 2 - IndicatorSize;
            var left = (Width - rowWidth) / 2;
            for (var i = 0; i < indicators.Count; i++)
            {
                var indicator = indicators[i];
                indicator.Size = new Vector2(IndicatorSize, IndicatorSize);
                indicator.SetCornerRadius(IndicatorSize / 2);
                indicator.BackgroundColor = i == currentPage ? ActiveColor : InactiveColor;
                indicator.Position = new Vector2(left + i * IndicatorSize * 2, (Height - IndicatorSize) / 2);
                indicator.RaycastTarget = Interactable;
            }
        }
    }
}
