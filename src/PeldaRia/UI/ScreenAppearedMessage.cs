namespace PeldaRia.UI
{
    /// <summary>
    /// Published when a screen becomes the top of the stack; Pushed is false when it was uncovered
    /// by a pop.
    /// </summary>
    public class ScreenAppearedMessage
    {
        public ScreenAppearedMessage(UIScreen screen, bool pushed)
        {
            Screen = screen;
            Pushed = pushed;
        }

        public UIScreen Screen { get; }

        public bool Pushed { get; }
    }
}
