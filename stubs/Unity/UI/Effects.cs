// Stand-in for UnityEngine.UI.BaseMeshEffect, Shadow and Outline (Unity UI): effects that change the mesh of a graphic.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Changes the mesh of the graphic on the same object.</summary>
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper vh);
    }

    /// <summary>A mesh effect; the graphic on the same object calls ModifyMesh when it rebuilds.</summary>
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public Graphic graphic => GetComponent<Graphic>();

        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>A copy of the mesh in the effect colour, offset by the effect distance.</summary>
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);

        /// <summary>The drawn mesh is not kept apart from the graphic's here, so nothing is added.</summary>
        public override void ModifyMesh(VertexHelper vh)
        {
        }
    }

    /// <summary>Four shadows, one toward each corner.</summary>
    public class Outline : Shadow
    {
    }
}
