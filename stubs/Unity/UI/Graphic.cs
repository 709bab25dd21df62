// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity UI): the base of everything drawn on a canvas.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A drawable UI element: colour, material, whether raycasts hit it, and a mesh that
    /// OnPopulateMesh builds and the mesh effects on the same object modify.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly List<Graphic> activeGraphics = new List<Graphic>();

        private static Material defaultGraphicMaterial;

        private Color graphicColor = Color.white;
        private Material graphicMaterial;

        /// <summary>The enabled graphics, in the order they were enabled.</summary>
        internal static IReadOnlyList<Graphic> ActiveGraphics => activeGraphics;

        public virtual Color color
        {
            get => graphicColor;
            set
            {
                if (graphicColor != value)
                {
                    graphicColor = value;
                    SetVerticesDirty();
                }
            }
        }

        /// <summary>Whether pointer raycasts can hit this graphic.</summary>
        public virtual bool raycastTarget { get; set; } = true;

        /// <summary>The material set on it, or the default one.</summary>
        public virtual Material material
        {
            get => graphicMaterial != null ? graphicMaterial : defaultMaterial;
            set
            {
                graphicMaterial = value;
                SetMaterialDirty();
            }
        }

        /// <summary>The material used when none is set: one shared "UI/Default" material.</summary>
        public virtual Material defaultMaterial
        {
            get
            {
                if (defaultGraphicMaterial == null)
                {
                    defaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                }

                return defaultGraphicMaterial;
            }
        }

        public virtual Texture mainTexture => null;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest canvas up the hierarchy.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>The mesh built by the last UpdateGeometry.</summary>
        internal VertexHelper Mesh { get; } = new VertexHelper();

        internal bool VerticesDirty { get; private set; } = true;

        protected override void OnEnable()
        {
            base.OnEnable();
            activeGraphics.Add(this);
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            activeGraphics.Remove(this);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetVerticesDirty();
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
            VerticesDirty = true;
        }

        public virtual void SetMaterialDirty()
        {
        }

        /// <summary>Sizes the rect to the graphic's own content size, where it has one.</summary>
        public virtual void SetNativeSize()
        {
        }

        /// <summary>Rebuilds the mesh now: OnPopulateMesh, then each mesh effect on the object.</summary>
        protected virtual void UpdateGeometry()
        {
            OnPopulateMesh(Mesh);
            foreach (var modifier in GetComponents<BaseMeshEffect>())
            {
                if (modifier.isActiveAndEnabled)
                {
                    modifier.ModifyMesh(Mesh);
                }
            }

            VerticesDirty = false;
        }

        /// <summary>Builds the mesh: by default one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// Orders two graphics as they are drawn: by sibling index along their hierarchy paths, so a
        /// later one is drawn on top.
        /// </summary>
        internal static int CompareDrawOrder(Graphic a, Graphic b)
        {
            var pathA = SiblingPath(a.transform);
            var pathB = SiblingPath(b.transform);
            for (var i = 0; i < pathA.Count && i < pathB.Count; i++)
            {
                if (pathA[i] != pathB[i])
                {
                    return pathA[i].CompareTo(pathB[i]);
                }
            }

            return pathA.Count.CompareTo(pathB.Count);
        }

        private static List<int> SiblingPath(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent)
            {
                path.Insert(0, t.GetSiblingIndex());
            }

            return path;
        }
    }

    /// <summary>A graphic that masks (Mask, RectMask2D) can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }
}
