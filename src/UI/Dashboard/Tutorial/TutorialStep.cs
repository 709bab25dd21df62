/*
 * Holds one tutorial step's title, description and analytics id, plus a factory for the view it
 * targets. View calls the factory on every read and is null when no factory was given.
 */
using System;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialStep
    {
        public UIView View => GetViewAction?.Invoke();
        
        public string Title { get; }
        public string Description { get; }
        public Func<UIView> GetViewAction { get; }

        public string AnalyticId { get; }

        public TutorialStep( Func<UIView> getViewAction, string title, string description, string analyticId)
        {
            GetViewAction = getViewAction;
            Title = title;
            Description = description;
            AnalyticId = analyticId;
        }
    }
}
