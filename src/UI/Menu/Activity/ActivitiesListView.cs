/*
 * Scrolling list of activities. Awake attaches its own ActivitiesListViewController, Initialize
 * sets a 6-unit scrollbar and the shared scroll view style, and Start hands that controller to the
 * list as its data source.
 */
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Menu.Activity
{
	public class ActivitiesListView : UIListView
	{
		private ActivitiesListViewController controller;

		public System.Action<IList<ActivityData>> ActivitiesUpdated { get; set; }

		protected override void Awake()
		{
			base.Awake();
			// Created in Awake so it already exists when Start assigns it as the DataSource.
			controller = this.AddComponent<ActivitiesListViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			SetScrollbarThickness(6f);
			ScrollViewFactory.SetStyle(this);
		}

		protected override void Start()
		{
			base.Start();
			DataSource = controller;
		}
	}
}
