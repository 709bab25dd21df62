/*
 * List view for online races that adds its OnlineRacesListViewController in Awake, so the
 * controller exists before Initialize runs. Initialize then applies a 6-unit scrollbar and the
 * shared scroll style.
 */
using PeldaRia.UI.ListView;
using UnityEngine;
using Sydenor.UI.Factories;
using TMPro;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRacesListView : UIListView
    {
        public OnlineRacesListViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            
            Controller = AddComponent<OnlineRacesListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(this);
        }
    }
}
