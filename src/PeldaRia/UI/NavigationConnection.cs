namespace PeldaRia.UI
{
    /// <summary>
    /// Where keyboard or controller navigation goes from one selectable: indexes into the list of
    /// a screen's selectables for right, left, down and up, -1 for nowhere.
    /// </summary>
    public struct NavigationConnection
    {
        public NavigationConnection(int right, int left, int down, int up)
        {
            Right = right;
            Left = left;
            Down = down;
            Up = up;
        }

        public int Right { get; }

        public int Left { get; }

        public int Down { get; }

        public int Up { get; }
    }
}
