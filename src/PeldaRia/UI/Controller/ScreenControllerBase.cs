namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// Controller of a whole screen. The screen stack calls OnAppear when its screen becomes the
    /// top one (pushed true when it was just pushed, false when the screens above were popped),
    /// OnFocus when it gains or loses the top, and OnClose when it is taken off the stack.
    /// </summary>
    public abstract class ScreenControllerBase : ViewController
    {
        public virtual void OnAppear(bool pushed)
        {
        }

        public virtual void OnFocus(bool focused)
        {
        }

        public virtual void OnClose()
        {
        }

        /// <summary>
        /// Closes the screen: it is taken off the stack and destroyed.
        /// </summary>
        public virtual void Close()
        {
            var screen = GetScreen();
            if (screen != null)
            {
                screen.Close();
            }
        }

        /// <summary>
        /// Implemented once, by the app's screen controller base, so every screen controller
        /// derives from that one class.
        /// </summary>
        protected abstract void SingleInheritanceCertainty();
    }
}
