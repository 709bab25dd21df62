namespace PeldaRia.UI
{
    /// <summary>
    /// Distances in from the left, top, right and bottom edges.
    /// </summary>
    public struct Insets
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public Insets(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>
        /// The same inset on all four edges.
        /// </summary>
        public Insets(float inset)
            : this(inset, inset, inset, inset)
        {
        }

        public static Insets zero => new Insets(0);

        /// <summary>
        /// Sum of the left and right insets.
        /// </summary>
        public float leftRight => left + right;

        /// <summary>
        /// Sum of the top and bottom insets.
        /// </summary>
        public float topBottom => top + bottom;
    }
}
