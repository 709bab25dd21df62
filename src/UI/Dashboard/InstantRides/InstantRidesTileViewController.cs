/*
 * Holds the instant group ride list for the tile. The list is filled either by an async load
 * through InstantRideManager or by an InstantRidesRefreshedMessage. Each update with data invokes
 * DataUpdated, and the view then reads rides per difficulty through InstantGroupRides.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Training.InstantRide;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.InstantRides
{
    public class InstantRidesTileViewController : ViewController,
        IHandle<InstantRidesRefreshedMessage>
    {
        public System.Action DataUpdated;
        
        private InstantRideManager instantRideManager;
        /// <summary>
        /// Shared empty list that stands in when the manager returns null.
        /// </summary>
        private static readonly List<InstantRideInfoData> EmptyData = new List<InstantRideInfoData>();

        protected override void Awake()
        {
            base.Awake();
            instantRideManager = IoC.Get<InstantRideManager>();
        }

        public List<InstantRideInfoData> Data { get; private set; } = EmptyData;
 
        public List<InstantRideInfoData> InstantGroupRides(InstantRideDifficulty type)
        {
            // Builds a new filtered list on each call, so callers can hold it while Data is
            // replaced.
            return Data.Where(d => d.GetDifficulty() == type).ToList();
        }

        public async Task LoadInstantGroupRides()
        {
            Data = await instantRideManager.GetInstantRidesAsync();
            // A destroyed view is not notified. A null result is replaced by the empty list
            // without invoking DataUpdated.
            if(IsDestroyed) return;
            if(Data != null) 
                DataUpdated?.Invoke();
            else
                Data = EmptyData;
        }
        
        void IHandle<InstantRidesRefreshedMessage>.Handle(InstantRidesRefreshedMessage message)
        {
            if (IsDestroyed || message.InstantGroupRides == null) return;
            
            // Copies the message's rides into a new list before notifying the view.
            Data = new List<InstantRideInfoData>(message.InstantGroupRides);
            DataUpdated?.Invoke();
        }
    }
}
