// Stand-in for the auto-layout components of UnityEngine.UI (Unity UI): layout elements, layout groups and the content size fitter, holding their settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Something with minimum, preferred and flexible sizes for layouts to read.</summary>
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();

        void CalculateLayoutInputVertical();

        float minWidth { get; }

        float preferredWidth { get; }

        float flexibleWidth { get; }

        float minHeight { get; }

        float preferredHeight { get; }

        float flexibleHeight { get; }

        int layoutPriority { get; }
    }

    /// <summary>Sizes set by hand for an object in a layout; -1 means not set.</summary>
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public virtual bool ignoreLayout { get; set; }

        public virtual float minWidth { get; set; } = -1;

        public virtual float minHeight { get; set; } = -1;

        public virtual float preferredWidth { get; set; } = -1;

        public virtual float preferredHeight { get; set; } = -1;

        public virtual float flexibleWidth { get; set; } = -1;

        public virtual float flexibleHeight { get; set; } = -1;

        public virtual int layoutPriority { get; set; } = 1;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    /// <summary>Lays out the child rects: padding and where the children sit in the free space.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour, ILayoutElement
    {
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0;

        public virtual float preferredWidth => 0;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float preferredHeight => 0;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 0;
    }

    /// <summary>Lays the children out in a row or a column.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childForceExpandWidth { get; set; } = true;

        public bool childForceExpandHeight { get; set; } = true;

        public bool childControlWidth { get; set; } = true;

        public bool childControlHeight { get; set; } = true;

        public bool childScaleWidth { get; set; }

        public bool childScaleHeight { get; set; }

        public bool reverseArrangement { get; set; }
    }

    /// <summary>Lays the children out left to right.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>Lays the children out top to bottom.</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>Lays the children out in a grid of equal cells.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>The corner of the first cell.</summary>
        public enum Corner
        {
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight
        }

        /// <summary>The direction the cells fill first.</summary>
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        /// <summary>What fixes the grid's shape.</summary>
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Corner startCorner { get; set; } = Corner.UpperLeft;

        public Axis startAxis { get; set; } = Axis.Horizontal;

        public Vector2 cellSize { get; set; } = new Vector2(100, 100);

        public Vector2 spacing { get; set; } = Vector2.zero;

        public Constraint constraint { get; set; } = Constraint.Flexible;

        public int constraintCount { get; set; } = 2;
    }

    /// <summary>Sizes its own rect to the layout sizes of its content.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        /// <summary>Which layout size an axis takes.</summary>
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; } = FitMode.Unconstrained;

        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;
    }
}
