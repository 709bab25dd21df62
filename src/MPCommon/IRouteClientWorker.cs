using MPCommon.Messages;

namespace MPCommon
{
    /// <summary>
    /// What a multiplayer client works for: it names the room, fills the messages the client
    /// sends and takes the ones it receives.
    /// </summary>
    public interface IRouteClientWorker
    {
        RoomId RoomId { get; }
        void FillRidersInfo(RidersInfoMessage msg);
        void FillRidersRuntimeData(RidersRuntimeDataMessage msg);
        void UpdateRidersInfo(RidersInfoMessage msg);

        /// <summary>
        /// Riders the worker knows no info of go into infoRequestMsg, which the client then asks
        /// the server for.
        /// </summary>
        void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg);
    }

    /// <summary>
    /// A worker of an online race, which also exchanges split results.
    /// </summary>
    public interface IOnlineRaceClientWorker : IRouteClientWorker
    {
        void FillSplitResults(SplitResultsMessage msg);

        /// <summary>
        /// The split whose results to ask the server for, or -1 for none.
        /// </summary>
        short RequestSplitResults();

        void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg);
    }
}
