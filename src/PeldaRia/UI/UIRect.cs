using System;
using PeldaRia.UI.Animations;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// Base of every toolkit view: a MonoBehaviour over a RectTransform with frame geometry in the
    /// parent's space, measured from the parent's top-left corner with y growing downwards.
    /// Layout anchors use the same convention: (0, 0) is the parent's top-left corner and (1, 1)
    /// its bottom-right corner. A view marked with NeedsLayoutChildren lays out its children before
    /// the frame ends; a size change marks it.
    /// </summary>
    public class UIRect : UIBehaviourWithLog
    {
        /// <summary>
        /// The layout unit views space their children by, in multiples.
        /// </summary>
        public const int Gap = 8;

        /// <summary>
        /// The inset views keep between their edges and the content along them.
        /// </summary>
        public const int StandardMargin = 20;

        private bool initialized;
        private float alpha = 1f;
        private FloatAnimation alphaAnimation;
        private Vector3Animation positionAnimation;
        private Vector3Animation scaleAnimation;
        private Vector3Animation sizeAnimation;
        private Action alphaCompleted;
        private Action positionCompleted;
        private Action scaleCompleted;
        private Action sizeCompleted;

        /// <summary>
        /// Creates a GameObject named after T under parent (detached without one) and adds a T to it; the view is
        /// initialised by the time this returns.
        /// </summary>
        public static T Create<T>(Transform parent = null) where T : UIRect
        {
            return Build<T>(CreateGameObject(typeof(T).Name), parent);
        }

        /// <summary>
        /// A GameObject for a new view: anchored and pivoted at the parent's top-left corner, so the
        /// view starts at Position (0, 0) and keeps its top-left corner when its size changes.
        /// </summary>
        private static GameObject CreateGameObject(string name)
        {
            var gameObject = new GameObject(name, typeof(RectTransform));
            var rectTransform = (RectTransform)gameObject.transform;
            rectTransform.anchorMin = rectTransform.anchorMax = rectTransform.pivot = new Vector2(0, 1);
            return gameObject;
        }

        /// <summary>
        /// Same as Create, with the GameObject given a name.
        /// </summary>
        public static T Create<T>(Transform parent, string name) where T : UIRect
        {
            var view = Create<T>(parent);
            view.name = name;
            return view;
        }

        /// <summary>
        /// A position far outside any screen, for views that must take no visible place.
        /// </summary>
        public static readonly Vector2 InactivePosition = new Vector2(-100000, -100000);

        /// <summary>
        /// Creates a view with its controller on the same GameObject; the controller is added first,
        /// so it is there when the view builds itself.
        /// </summary>
        public static TView Create<TView, TController>(Transform parent = null)
            where TView : UIRect
            where TController : Component
        {
            var gameObject = CreateGameObject(typeof(TView).Name);
            gameObject.AddComponent<TController>();
            return Build<TView>(gameObject, parent);
        }

        /// <summary>
        /// Adds the view to its new GameObject and builds it, then parents it: the GameObject is
        /// still active at the root, so Awake runs first, even under an inactive parent.
        /// </summary>
        private static T Build<T>(GameObject gameObject, Transform parent) where T : UIRect
        {
            var view = gameObject.AddComponent<T>();
            view.EnsureInitialized();
            gameObject.transform.SetParent(parent, false);
            return view;
        }

        /// <summary>
        /// Creates a plain rect (a container for other views) under parent.
        /// </summary>
        public static UIRect Create(Transform parent, string name)
        {
            return Create<UIRect>(parent, name);
        }

        /// <summary>
        /// Same as Create, detached, with the GameObject given a name.
        /// </summary>
        public static T Create<T>(string name) where T : UIRect
        {
            return Create<T>(null, name);
        }

        public RectTransform RectTransform => (RectTransform)transform;

        /// <summary>
        /// When set, the children are laid out again before the end of the frame.
        /// </summary>
        public bool NeedsLayoutChildren { get; set; }

        public Transform Parent
        {
            get => transform.parent;
            set => transform.SetParent(value, false);
        }

        /// <summary>
        /// Size of the parent's rect, or of the screen for a view with no RectTransform parent.
        /// </summary>
        public Vector2 ParentSize => GetParentSize(RectTransform);

        public Vector2 Size
        {
            get => GetSize(RectTransform);
            set
            {
                var rectTransform = RectTransform;
                var old = GetSize(rectTransform);
                if (old == value)
                {
                    return;
                }

                var parentSize = GetParentSize(rectTransform);
                rectTransform.sizeDelta = value - Vector2.Scale(parentSize, rectTransform.anchorMax - rectTransform.anchorMin);
                NeedsLayoutChildren = true;
                OnRectTransformDimensionsChange();
            }
        }

        public float Width
        {
            get => Size.x;
            set => Size = new Vector2(value, Height);
        }

        public float Height
        {
            get => Size.y;
            set => Size = new Vector2(Width, value);
        }

        /// <summary>
        /// Top-left corner in the parent's space (y down).
        /// </summary>
        public Vector2 Position
        {
            get
            {
                var rectTransform = RectTransform;
                var parentSize = GetParentSize(rectTransform);
                var size = GetSize(rectTransform);
                var left = rectTransform.anchorMin.x * parentSize.x + rectTransform.anchoredPosition.x - rectTransform.sizeDelta.x * rectTransform.pivot.x;
                var bottomUp = rectTransform.anchorMin.y * parentSize.y + rectTransform.anchoredPosition.y - rectTransform.sizeDelta.y * rectTransform.pivot.y;
                return new Vector2(left, parentSize.y - bottomUp - size.y);
            }
            set
            {
                var delta = value - Position;
                RectTransform.anchoredPosition += new Vector2(delta.x, -delta.y);
            }
        }

        public float Left
        {
            get => Position.x;
            set => Position = new Vector2(value, Top);
        }

        public float Top
        {
            get => Position.y;
            set => Position = new Vector2(Left, value);
        }

        public float Right
        {
            get => Left + Width;
            set => Left = value - Width;
        }

        public float Bottom
        {
            get => Top + Height;
            set => Top = value - Height;
        }

        public float CenterX
        {
            get => Left + Width / 2;
            set => Left = value - Width / 2;
        }

        public float CenterY
        {
            get => Top + Height / 2;
            set => Top = value - Height / 2;
        }

        public Vector2 Center
        {
            get => new Vector2(CenterX, CenterY);
            set => Position = value - Size / 2;
        }

        public Vector3 Scale
        {
            get => transform.localScale;
            set => transform.localScale = value;
        }

        /// <summary>
        /// Local z of the view, for ordering views in depth.
        /// </summary>
        public float Z
        {
            get => transform.localPosition.z;
            set
            {
                var position = transform.localPosition;
                transform.localPosition = new Vector3(position.x, position.y, value);
            }
        }

        public bool Active
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public bool ActiveInHierarchy => gameObject.activeInHierarchy;

        /// <summary>
        /// True when the view or one of its parents is inactive.
        /// </summary>
        public bool HiddenInHierarchy => !gameObject.activeInHierarchy;

        /// <summary>
        /// Hidden views keep their place but are not shown and take no input; the opposite of
        /// Active for the GameObject.
        /// </summary>
        public bool Hidden
        {
            get => !gameObject.activeSelf;
            set => gameObject.SetActive(!value);
        }

        /// <summary>
        /// Opacity of the view and all its children, from 0 to 1.
        /// </summary>
        public float Alpha
        {
            get => alpha;
            set => alpha = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Clips the children to this view's rect.
        /// </summary>
        public bool MaskChildren
        {
            get => GetComponent<RectMask2D>() != null;
            set
            {
                var mask = GetComponent<RectMask2D>();
                if (value && mask == null)
                {
                    gameObject.AddComponent<RectMask2D>();
                }
                else if (!value && mask != null)
                {
                    Destroy(mask);
                }
            }
        }

        /// <summary>
        /// Creates a view of type T as a child of this one.
        /// </summary>
        public T CreateSubview<T>() where T : UIRect
        {
            return Create<T>(transform);
        }

        public T AddComponent<T>() where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        public void SetAsLastSibling()
        {
            transform.SetAsLastSibling();
        }

        public void SetAsFirstSibling()
        {
            transform.SetAsFirstSibling();
        }

        public void SetScale(float scale)
        {
            transform.localScale = new Vector3(scale, scale, 1f);
        }

        /// <summary>
        /// Scales x and y, leaving z as it is.
        /// </summary>
        public void SetScaleXY(float scale)
        {
            transform.localScale = new Vector3(scale, scale, transform.localScale.z);
        }

        /// <summary>
        /// Places the view at its parent's top-left corner, keeping its size.
        /// </summary>
        public void Layout()
        {
            Layout(0, 0, 0, 0);
        }

        /// <summary>
        /// Places the view, keeping its size: its own point at (anchorMaxX, anchorMaxY) goes on the
        /// parent's point at (anchorMinX, anchorMinY), both as fractions of the width and height (y
        /// down), moved by the margins (left/top push towards right/bottom, right/bottom push back)
        /// and by anchorX/anchorY. Example: (0.5, 1, 1, 1) puts the view's bottom-right corner on
        /// the middle of the parent's bottom edge.
        /// </summary>
        public void Layout(float anchorMinX = 0.5f, float anchorMinY = 0.5f, float anchorMaxX = 0.5f, float anchorMaxY = 0.5f,
            float left = 0, float top = 0, float right = 0, float bottom = 0, float anchorX = 0, float anchorY = 0)
        {
            var rectTransform = RectTransform;
            var size = GetSize(rectTransform);
            rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(anchorMinX, 1 - anchorMinY);
            rectTransform.pivot = new Vector2(anchorMaxX, 1 - anchorMaxY);
            rectTransform.sizeDelta = size;
            rectTransform.anchoredPosition = new Vector2(left - right + anchorX, -(top - bottom + anchorY));
        }

        /// <summary>
        /// Stretches the view over its whole parent, so that it follows the parent's size.
        /// </summary>
        public void Stretch()
        {
            var rectTransform = RectTransform;
            var oldSize = GetSize(rectTransform);
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.sizeDelta = Vector2.zero;
            rectTransform.anchoredPosition = Vector2.zero;
            if (GetSize(rectTransform) != oldSize)
            {
                NeedsLayoutChildren = true;
                OnRectTransformDimensionsChange();
            }
        }

        /// <summary>
        /// Lays out the children now if the view was marked as needing it.
        /// </summary>
        public void LayoutChildrenIfNeeded()
        {
            if (!NeedsLayoutChildren)
            {
                return;
            }

            NeedsLayoutChildren = false;
            LayoutChildren();
        }

        /// <summary>
        /// Finds this view's top-left corner in the space of an ancestor view; false when the
        /// ancestor is not above this view.
        /// </summary>
        public bool TryGetPositionInParent(UIRect parent, out Vector2 position)
        {
            position = Vector2.zero;
            if (parent == null)
            {
                return false;
            }

            var current = this;
            while (current != null && current != parent)
            {
                position += current.Position;
                var next = current.transform.parent;
                current = next == null ? null : next.GetComponent<UIRect>();
            }

            return current == parent;
        }

        /// <summary>
        /// Finds the screen this view is on and this view's top-left corner in that screen's
        /// space; false when the view is on no screen.
        /// </summary>
        public bool TryGetPositionOnScreen(out Vector2 position, out UIScreen screen)
        {
            position = Vector2.zero;
            screen = GetComponentInParent<UIScreen>();
            return screen != null && TryGetPositionInParent(screen, out position);
        }

        public void SetAlphaAnimated(float alpha, float duration, Action completed = null)
        {
            StopAlphaAnimation();
            alphaAnimation = new FloatAnimation(Alpha, alpha, duration);
            alphaCompleted = completed;
        }

        public FloatAnimation GetAlphaAnimation()
        {
            return alphaAnimation;
        }

        public void StopAlphaAnimation()
        {
            alphaAnimation = null;
            alphaCompleted = null;
        }

        /// <summary>
        /// Moves the top-left corner to position over duration seconds; interpolation defaults to
        /// linear.
        /// </summary>
        public void SetPositionAnimated(Vector2 position, float duration, Action completed = null)
        {
            positionAnimation = new Vector3Animation(Position, position, duration);
            positionCompleted = completed;
        }

        public void SetPositionAnimated(Vector2 position, float duration, Func<float, float, float, float> interpolation)
        {
            positionAnimation = new Vector3Animation(Position, position, duration) { Interpolation = interpolation };
            positionCompleted = null;
        }

        public void StopPositionAnimation()
        {
            positionAnimation = null;
            positionCompleted = null;
        }

        /// <summary>
        /// True while an alpha, position, scale or size animation runs.
        /// </summary>
        public bool IsAnimating => alphaAnimation != null || positionAnimation != null || scaleAnimation != null || sizeAnimation != null;

        /// <summary>
        /// Stops every running animation where it is, without calling their completions.
        /// </summary>
        public void StopAllAnimations()
        {
            StopAlphaAnimation();
            StopPositionAnimation();
            scaleAnimation = null;
            scaleCompleted = null;
            sizeAnimation = null;
            sizeCompleted = null;
        }

        public void SetScaleAnimated(Vector3 scale, float duration, Action completed = null)
        {
            scaleAnimation = new Vector3Animation(Scale, scale, duration);
            scaleCompleted = completed;
        }

        public void SetSizeAnimated(Vector2 size, float duration = 0.3f, Action completed = null)
        {
            sizeAnimation = new Vector3Animation(Size, size, duration);
            sizeCompleted = completed;
        }

        /// <summary>
        /// The first enabling (right after Awake, so after a subclass's Awake has set up what
        /// Initialize needs) builds the view.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            EnsureInitialized();
        }

        /// <summary>
        /// Lays out the pending children, so that a subclass's Update after base.Update() reads the
        /// current layout.
        /// </summary>
        protected virtual void Update()
        {
            LayoutChildrenIfNeeded();
        }

        /// <summary>
        /// Builds the view's children; runs once, when the view is first enabled (after Awake) or
        /// created by Create.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Places the children in the current size.
        /// </summary>
        protected virtual void LayoutChildren()
        {
        }

        /// <summary>
        /// A rect whose size changes from outside (its anchors, its parent, the canvas) lays out its
        /// children again, as one whose Size is set does.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Runs Initialize once, whichever of Create and the first OnEnable comes first.
        /// </summary>
        protected void EnsureInitialized()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            Initialize();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Runs the animations and the pending layout at the end of every frame.
        /// </summary>
        protected virtual void LateUpdate()
        {
            StepAnimations();
            LayoutChildrenIfNeeded();
        }

        private void StepAnimations()
        {
            if (alphaAnimation != null)
            {
                Alpha = (float)alphaAnimation.GetValue();
                if (alphaAnimation.IsFinished)
                {
                    var completed = alphaCompleted;
                    StopAlphaAnimation();
                    completed?.Invoke();
                }
            }

            if (positionAnimation != null)
            {
                var value = (Vector3)positionAnimation.GetValue();
                Position = new Vector2(value.x, value.y);
                if (positionAnimation.IsFinished)
                {
                    var completed = positionCompleted;
                    StopPositionAnimation();
                    completed?.Invoke();
                }
            }

            if (scaleAnimation != null)
            {
                Scale = (Vector3)scaleAnimation.GetValue();
                if (scaleAnimation.IsFinished)
                {
                    var completed = scaleCompleted;
                    scaleAnimation = null;
                    scaleCompleted = null;
                    completed?.Invoke();
                }
            }

            if (sizeAnimation != null)
            {
                var value = (Vector3)sizeAnimation.GetValue();
                Size = new Vector2(value.x, value.y);
                if (sizeAnimation.IsFinished)
                {
                    var completed = sizeCompleted;
                    sizeAnimation = null;
                    sizeCompleted = null;
                    completed?.Invoke();
                }
            }
        }

        /// <summary>
        /// Size of a RectTransform worked out from its anchors, its sizeDelta and its parent's
        /// size.
        /// </summary>
        internal static Vector2 GetSize(RectTransform rectTransform)
        {
            // A root canvas covers the screen, whatever its own anchors and sizeDelta say.
            if (rectTransform.parent == null && rectTransform.GetComponent<Canvas>() != null)
            {
                return rectTransform.rect.size;
            }

            var parentSize = GetParentSize(rectTransform);
            return Vector2.Scale(parentSize, rectTransform.anchorMax - rectTransform.anchorMin) + rectTransform.sizeDelta;
        }

        internal static Vector2 GetParentSize(RectTransform rectTransform)
        {
            var parent = rectTransform.parent as RectTransform;
            if (parent == null)
            {
                return new Vector2(Screen.width, Screen.height);
            }

            return GetSize(parent);
        }
    }
}
