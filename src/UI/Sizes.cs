namespace Sydenor.UI
{
    /// <summary>
    /// Corner radii in UI units, stepping down 16, 12, 8, 4.
    /// </summary>
    public static class Sizes
    {
        public const float CornerRadius = 16f;
        public const float CornerRadiusSmall = 12f;
        public const float CornerRadiusXs = 8f;
        public const float CornerRadius2Xs = 4f;

        /// <summary>
        /// Font size, in UI units, of a full-screen page's title label.
        /// </summary>
        public const int TitleLabel_PreferredHeight = 80;

        /// <summary>
        /// Side inset of a full-screen page's content from the screen edges.
        /// </summary>
        public const float ScreenSafeArea_SideInsetUi = 160f;

        public static class Workouts
        {
            public const float CornerRadius = 16f;
            /// <summary>
            /// The Workouts small radius is 8, unlike the top-level CornerRadiusSmall of 12.
            /// </summary>
            public const float CornerRadiusSmall = 8f;
            public const float CornerRadiusTiny = 4f;
        }
    }
}
