/*
 * Maps multiplayer client states to UI text and to two yes/no display decisions. Four states
 * (rider already connected, old client refused, banned, disconnected by network) get a localized
 * message from I18n.Other and return true for both logging and a flash message. Every other state
 * falls back to its enum name and is neither logged nor flashed. The three switches list the same
 * four cases, so a new state has to be added to each one.
 */
using Sydenor;

namespace Sydenor.Utils
{
    public static class UIMpClientStateHelper
    {
        public static string UIMessageString(MPCommon.ClientState state)
        {
            switch (state)
            {
                case MPCommon.ClientState.ServerRefusedRiderAlreadyConnected:
                    return I18n.Other.Get("netUserAlreadyConnected");
                case MPCommon.ClientState.ServerRefusedOldClient:
                    return I18n.Other.Get("netVersionNotSupported");
                case MPCommon.ClientState.Banned:
                    return I18n.Other.Get("netUserBannedInRoom");
                case MPCommon.ClientState.DisconnectedByNetwork:
                    return I18n.Other.Get("netMultiplayerConnectionFail");
                default:
                    // Other states return the enum member name as is, with no translation lookup.
                    return state.ToString();
            }
        }

        public static bool ShouldLogStateChange(MPCommon.ClientState state)
        {
            switch (state)
            {
                case MPCommon.ClientState.ServerRefusedRiderAlreadyConnected:
                case MPCommon.ClientState.ServerRefusedOldClient:
                case MPCommon.ClientState.Banned:
                case MPCommon.ClientState.DisconnectedByNetwork:
                    return true;
                default:
                    return false;
            }
        }

        public static bool ShouldShowFlashMessage(MPCommon.ClientState state)
        {
            switch (state)
            {
                case MPCommon.ClientState.ServerRefusedRiderAlreadyConnected:
                case MPCommon.ClientState.ServerRefusedOldClient:
                case MPCommon.ClientState.Banned:
                case MPCommon.ClientState.DisconnectedByNetwork:
                    return true;
                default:
                    return false;
            }
        }
    }
}
