// Stand-in for the auto-layout of UnityEngine.UI (Unity UI): layout elements, row, column and grid layout groups,
// and the content size fitter. Each frame (LateUpdate) a layout pass sizes and places the rects.
using System.Collections.Generic;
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

    /// <summary>
    /// Reads the layout sizes of a rect from the layout elements on its object: per size, the
    /// highest-priority element that sets it (0 or more) wins, and among equal priorities the
    /// largest value.
    /// </summary>
    internal static class LayoutSizes
    {
        public static float Min(RectTransform rect, int axis)
        {
            return Property(rect, e => axis == 0 ? e.minWidth : e.minHeight, 0);
        }

        public static float Preferred(RectTransform rect, int axis)
        {
            return Mathf.Max(Min(rect, axis), Property(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight, 0));
        }

        public static float Flexible(RectTransform rect, int axis)
        {
            return Property(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight, 0);
        }

        private static float Property(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            var value = defaultValue;
            var maxPriority = int.MinValue;
            foreach (var component in rect.GetComponents<Component>())
            {
                if (!(component is ILayoutElement element) || (component is Behaviour behaviour && !behaviour.isActiveAndEnabled))
                {
                    continue;
                }

                var priority = element.layoutPriority;
                if (priority < maxPriority)
                {
                    continue;
                }

                var propertyValue = property(element);
                if (propertyValue < 0)
                {
                    continue;
                }

                if (priority > maxPriority)
                {
                    value = propertyValue;
                    maxPriority = priority;
                }
                else if (propertyValue > value)
                {
                    value = propertyValue;
                }
            }

            return value;
        }

        /// <summary>Sets the size of a rect along an axis, whatever its anchors.</summary>
        public static void SetSize(RectTransform rect, int axis, float size)
        {
            var parent = rect.parent as RectTransform;
            var parentSize = parent != null ? parent.rect.size : Vector2.zero;
            var sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size - parentSize[axis] * (rect.anchorMax[axis] - rect.anchorMin[axis]);
            rect.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Runs the layout of a rect and of the rects under it: its own fitter, then its layout
        /// group, width before height, then each child that has layout components.
        /// </summary>
        public static void Run(RectTransform rect)
        {
            var fitter = rect.GetComponent<ContentSizeFitter>();
            var group = rect.GetComponent<LayoutGroup>();
            var fits = fitter != null && fitter.isActiveAndEnabled;
            var arranges = group != null && group.isActiveAndEnabled;
            for (var axis = 0; axis < 2; axis++)
            {
                if (fits)
                {
                    fitter.Fit(axis);
                }

                if (arranges)
                {
                    group.SetChildren(axis);
                }
            }

            for (var i = 0; i < rect.childCount; i++)
            {
                if (rect.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy
                    && (child.GetComponent<LayoutGroup>() != null || child.GetComponent<ContentSizeFitter>() != null))
                {
                    Run(child);
                }
            }
        }

        /// <summary>True when a layout group on the parent runs this rect's layout.</summary>
        public static bool LaidOutByParent(RectTransform rect)
        {
            var parentGroup = rect.parent != null ? rect.parent.GetComponent<LayoutGroup>() : null;
            return parentGroup != null && parentGroup.isActiveAndEnabled;
        }
    }

    /// <summary>
    /// Lays out the child rects: padding, and where the children sit in the free space. Its own
    /// sizes are worked out from the children when read.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        /// <summary>Space kept free inside the group's rect.</summary>
        public RectOffset padding { get; set; } = new RectOffset();

        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;

        protected RectTransform rectTransform => transform as RectTransform;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => Sizes(0).x;

        public virtual float preferredWidth => Sizes(0).y;

        public virtual float flexibleWidth => Sizes(0).z;

        public virtual float minHeight => Sizes(1).x;

        public virtual float preferredHeight => Sizes(1).y;

        public virtual float flexibleHeight => Sizes(1).z;

        public virtual int layoutPriority => 0;

        /// <summary>The children that take part: active, and not marked to ignore layout.</summary>
        protected List<RectTransform> Children
        {
            get
            {
                var children = new List<RectTransform>();
                for (var i = 0; i < transform.childCount; i++)
                {
                    if (!(transform.GetChild(i) is RectTransform child) || !child.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    var element = child.GetComponent<LayoutElement>();
                    if (element != null && element.isActiveAndEnabled && element.ignoreLayout)
                    {
                        continue;
                    }

                    children.Add(child);
                }

                return children;
            }
        }

        /// <summary>Minimum, preferred and flexible size of the group along an axis (x, y, z).</summary>
        internal abstract Vector3 Sizes(int axis);

        /// <summary>Sizes and places the children along an axis.</summary>
        internal abstract void SetChildren(int axis);

        protected virtual void LateUpdate()
        {
            if (!LayoutSizes.LaidOutByParent(rectTransform))
            {
                LayoutSizes.Run(rectTransform);
            }
        }

        /// <summary>0, 0.5 or 1: where childAlignment puts the children along an axis.</summary>
        protected float AlignmentOnAxis(int axis)
        {
            return axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
        }

        protected float PaddingOnAxis(int axis)
        {
            return axis == 0 ? (padding.left + padding.right) : (padding.top + padding.bottom);
        }

        /// <summary>Where content of the given size starts along an axis, after padding and alignment.</summary>
        protected float StartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            var surplus = rectTransform.rect.size[axis] - (requiredSpaceWithoutPadding + PaddingOnAxis(axis));
            return (axis == 0 ? padding.left : padding.top) + surplus * AlignmentOnAxis(axis);
        }

        /// <summary>
        /// Anchors a child to the group's top-left corner and places it at pos (from the left, or
        /// down from the top) with the given size along the axis.
        /// </summary>
        protected void SetChildAlongAxis(RectTransform child, int axis, float pos, float size)
        {
            child.anchorMin = Vector2.up;
            child.anchorMax = Vector2.up;
            var sizeDelta = child.sizeDelta;
            sizeDelta[axis] = size;
            child.sizeDelta = sizeDelta;
            var anchored = child.anchoredPosition;
            anchored[axis] = axis == 0 ? pos + size * child.pivot[axis] : -pos - size * (1f - child.pivot[axis]);
            child.anchoredPosition = anchored;
        }

        /// <summary>Places a child without changing its size.</summary>
        protected void SetChildAlongAxis(RectTransform child, int axis, float pos)
        {
            child.anchorMin = Vector2.up;
            child.anchorMax = Vector2.up;
            var size = child.sizeDelta[axis];
            var anchored = child.anchoredPosition;
            anchored[axis] = axis == 0 ? pos + size * child.pivot[axis] : -pos - size * (1f - child.pivot[axis]);
            child.anchoredPosition = anchored;
        }
    }

    /// <summary>
    /// Lays the children out in a row or a column: along it they share the space by their
    /// minimum, preferred and flexible sizes; across it each takes the group's inner size or its
    /// own preferred one.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childForceExpandWidth { get; set; } = true;

        public bool childForceExpandHeight { get; set; } = true;

        public bool childControlWidth { get; set; } = true;

        public bool childControlHeight { get; set; } = true;

        /// <summary>Whether the children go top to bottom rather than left to right.</summary>
        internal abstract bool IsVertical { get; }

        internal override Vector3 Sizes(int axis)
        {
            var combinedPadding = PaddingOnAxis(axis);
            var totalMin = combinedPadding;
            var totalPreferred = combinedPadding;
            var totalFlexible = 0f;
            var alongOtherAxis = IsVertical ^ (axis == 1);
            var children = Children;
            foreach (var child in children)
            {
                ChildSizes(child, axis, out var min, out var preferred, out var flexible);
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }

            if (!alongOtherAxis && children.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }

            return new Vector3(totalMin, Mathf.Max(totalMin, totalPreferred), totalFlexible);
        }

        internal override void SetChildren(int axis)
        {
            var size = rectTransform.rect.size[axis];
            var controlSize = axis == 0 ? childControlWidth : childControlHeight;
            var alignmentOnAxis = AlignmentOnAxis(axis);
            var children = Children;
            if (IsVertical ^ (axis == 1))
            {
                var innerSize = size - PaddingOnAxis(axis);
                foreach (var child in children)
                {
                    ChildSizes(child, axis, out var min, out var preferred, out var flexible);
                    var requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    var startOffset = StartOffset(axis, requiredSpace);
                    if (controlSize)
                    {
                        SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                    }
                    else
                    {
                        SetChildAlongAxis(child, axis, startOffset + (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis);
                    }
                }

                return;
            }

            var totals = Sizes(axis);
            var pos = axis == 0 ? (float)padding.left : padding.top;
            var itemFlexibleMultiplier = 0f;
            var surplusSpace = size - totals.y;
            if (surplusSpace > 0)
            {
                if (totals.z == 0)
                {
                    pos = StartOffset(axis, totals.y - PaddingOnAxis(axis));
                }
                else
                {
                    itemFlexibleMultiplier = surplusSpace / totals.z;
                }
            }

            var minMaxLerp = totals.x != totals.y ? Mathf.Clamp01((size - totals.x) / (totals.y - totals.x)) : 0f;
            foreach (var child in children)
            {
                ChildSizes(child, axis, out var min, out var preferred, out var flexible);
                var childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * itemFlexibleMultiplier;
                if (controlSize)
                {
                    SetChildAlongAxis(child, axis, pos, childSize);
                }
                else
                {
                    SetChildAlongAxis(child, axis, pos + (childSize - child.sizeDelta[axis]) * alignmentOnAxis);
                }

                pos += childSize + spacing;
            }
        }

        /// <summary>A child's sizes: its layout sizes when the group controls them, else its current size.</summary>
        private void ChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            var controlSize = axis == 0 ? childControlWidth : childControlHeight;
            var forceExpand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            if (controlSize)
            {
                min = LayoutSizes.Min(child, axis);
                preferred = LayoutSizes.Preferred(child, axis);
                flexible = LayoutSizes.Flexible(child, axis);
            }
            else
            {
                min = child.sizeDelta[axis];
                preferred = min;
                flexible = 0;
            }

            if (forceExpand)
            {
                flexible = Mathf.Max(flexible, 1);
            }
        }
    }

    /// <summary>Lays the children out left to right.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => false;
    }

    /// <summary>Lays the children out top to bottom.</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => true;
    }

    /// <summary>Lays the children out in a grid of equal cells, row by row or column by column.</summary>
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

        internal override Vector3 Sizes(int axis)
        {
            var count = Children.Count;
            int minCells;
            int preferredCells;
            if (axis == 0)
            {
                if (constraint == Constraint.FixedColumnCount)
                {
                    minCells = preferredCells = constraintCount;
                }
                else if (constraint == Constraint.FixedRowCount)
                {
                    minCells = preferredCells = Mathf.CeilToInt(count / (float)constraintCount - 0.001f);
                }
                else
                {
                    minCells = 1;
                    preferredCells = Mathf.CeilToInt(Mathf.Sqrt(count));
                }
            }
            else
            {
                if (constraint == Constraint.FixedColumnCount)
                {
                    minCells = Mathf.CeilToInt(count / (float)constraintCount - 0.001f);
                }
                else if (constraint == Constraint.FixedRowCount)
                {
                    minCells = constraintCount;
                }
                else
                {
                    var width = rectTransform.rect.width;
                    var cellCountX = Mathf.Max(1, Mathf.FloorToInt((width - (padding.left + padding.right) + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                    minCells = Mathf.CeilToInt(count / (float)cellCountX);
                }

                preferredCells = minCells;
            }

            var min = PaddingOnAxis(axis) + (cellSize[axis] + spacing[axis]) * minCells - spacing[axis];
            var preferred = PaddingOnAxis(axis) + (cellSize[axis] + spacing[axis]) * preferredCells - spacing[axis];
            return new Vector3(min, preferred, -1);
        }

        internal override void SetChildren(int axis)
        {
            var children = Children;
            foreach (var child in children)
            {
                child.anchorMin = Vector2.up;
                child.anchorMax = Vector2.up;
                child.sizeDelta = cellSize;
            }

            // Cells are placed once both axes are known, on the vertical pass.
            if (axis == 0 || children.Count == 0)
            {
                return;
            }

            var size = rectTransform.rect.size;
            int cellCountX;
            int cellCountY;
            if (constraint == Constraint.FixedColumnCount)
            {
                cellCountX = constraintCount;
                cellCountY = children.Count > cellCountX ? children.Count / cellCountX + (children.Count % cellCountX > 0 ? 1 : 0) : 1;
            }
            else if (constraint == Constraint.FixedRowCount)
            {
                cellCountY = constraintCount;
                cellCountX = children.Count > cellCountY ? children.Count / cellCountY + (children.Count % cellCountY > 0 ? 1 : 0) : 1;
            }
            else
            {
                cellCountX = cellSize.x + spacing.x <= 0 ? int.MaxValue
                    : Mathf.Max(1, Mathf.FloorToInt((size.x - (padding.left + padding.right) + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
                cellCountY = cellSize.y + spacing.y <= 0 ? int.MaxValue
                    : Mathf.Max(1, Mathf.FloorToInt((size.y - (padding.top + padding.bottom) + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            }

            var cornerX = (int)startCorner % 2;
            var cornerY = (int)startCorner / 2;
            int cellsPerMainAxis;
            int actualCellCountX;
            int actualCellCountY;
            if (startAxis == Axis.Horizontal)
            {
                cellsPerMainAxis = cellCountX;
                actualCellCountX = Mathf.Clamp(cellCountX, 1, children.Count);
                actualCellCountY = Mathf.Clamp(cellCountY, 1, Mathf.CeilToInt(children.Count / (float)cellsPerMainAxis));
            }
            else
            {
                cellsPerMainAxis = cellCountY;
                actualCellCountY = Mathf.Clamp(cellCountY, 1, children.Count);
                actualCellCountX = Mathf.Clamp(cellCountX, 1, Mathf.CeilToInt(children.Count / (float)cellsPerMainAxis));
            }

            var startX = StartOffset(0, actualCellCountX * cellSize.x + (actualCellCountX - 1) * spacing.x);
            var startY = StartOffset(1, actualCellCountY * cellSize.y + (actualCellCountY - 1) * spacing.y);
            for (var i = 0; i < children.Count; i++)
            {
                var positionX = startAxis == Axis.Horizontal ? i % cellsPerMainAxis : i / cellsPerMainAxis;
                var positionY = startAxis == Axis.Horizontal ? i / cellsPerMainAxis : i % cellsPerMainAxis;
                if (cornerX == 1)
                {
                    positionX = actualCellCountX - 1 - positionX;
                }

                if (cornerY == 1)
                {
                    positionY = actualCellCountY - 1 - positionY;
                }

                SetChildAlongAxis(children[i], 0, startX + (cellSize.x + spacing.x) * positionX, cellSize.x);
                SetChildAlongAxis(children[i], 1, startY + (cellSize.y + spacing.y) * positionY, cellSize.y);
            }
        }
    }

    /// <summary>Sizes its own rect, per axis, to the minimum or preferred layout size of its object.</summary>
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

        private RectTransform rectTransform => transform as RectTransform;

        /// <summary>Sets the rect's size along an axis from its layout sizes.</summary>
        internal void Fit(int axis)
        {
            var fit = axis == 0 ? horizontalFit : verticalFit;
            if (fit == FitMode.Unconstrained)
            {
                return;
            }

            var size = fit == FitMode.MinSize ? LayoutSizes.Min(rectTransform, axis) : LayoutSizes.Preferred(rectTransform, axis);
            LayoutSizes.SetSize(rectTransform, axis, size);
        }

        /// <summary>Runs the layout here, unless a layout group on this object or its parent does.</summary>
        protected virtual void LateUpdate()
        {
            var group = GetComponent<LayoutGroup>();
            if ((group == null || !group.isActiveAndEnabled) && !LayoutSizes.LaidOutByParent(rectTransform))
            {
                LayoutSizes.Run(rectTransform);
            }
        }
    }
}
