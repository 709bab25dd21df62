using System;

namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// One button of a dialog: its title, its style and the handler its button runs.
    /// </summary>
    public class DialogAction
    {
        public DialogAction(string title, DialogActionStyle style, Action action)
        {
            Title = title;
            Style = style;
            Handler = action;
        }

        public string Title { get; }

        public DialogActionStyle Style { get; }

        public Action Handler { get; }
    }
}
