/*
 * Defines a scrollable list of virtual partners that adds its controller in Awake. Start builds
 * the data source from the controller's unit settings and requests the first page. Update requests
 * another page when the list reaches the bottom, once for each arrival there, but only after the
 * controller's UpdatedList flag is set. Row selection is forwarded to the controller.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnersListView : UIListView
    {
        /// <summary>
        /// Starts true, so no page is requested until the list has first scrolled away from the
        /// bottom; moving above the bottom re-arms it.
        /// </summary>
        private bool endOfListTriggered = true;

        public VirtualPartnersListViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<VirtualPartnersListViewController>();
        }

        protected override void Start()
        {
            base.Start();
            // Reads the unit settings the controller loaded in its Awake; the controller's Data
            // property only works once this DataSource exists.
            DataSource = new VirtualPartnersDataSource(Controller.UnitSystem, Controller.PowerUnit,
                Controller.IndicateSelected);
            Controller.LoadNextPage();
        }

        protected override void Update()
        {
            base.Update();

            // Until something sets UpdatedList, scrolling never loads pages.
            if (!Controller.UpdatedList) return;

            // In a Unity ScrollRect, a vertical normalizedPosition of 0 means the list is scrolled
            // to the bottom.
            if (ScrollRectComponent.normalizedPosition.y < float.Epsilon && !endOfListTriggered)
            {
                Controller.LoadNextPage();
                endOfListTriggered = true;
            }
            else if (ScrollRectComponent.normalizedPosition.y > float.Epsilon && endOfListTriggered)
            {
                endOfListTriggered = false;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            OnItemSelected.AddListener(Controller.ItemSelected);
            SetScrollbarThickness(6);

            ScrollViewFactory.SetStyle(this);
        }

        protected override void OnDestroy()
        {
            OnItemSelected.RemoveListener(Controller.ItemSelected);
        }
    }
}
