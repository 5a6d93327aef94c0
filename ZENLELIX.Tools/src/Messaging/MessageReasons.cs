/*
 * Maps each server response code to an English sentence for display or logging. There is one
 * ResponseString overload per response enum. Each switch covers the codes it knows and falls back
 * to a sentence carrying the raw number, so any value, including one the enum does not define,
 * yields text.
 */
namespace ZENLELIX.Tools.Messaging
{
    /// <summary>
    /// Readable text for the response codes that the server returns.
    /// </summary>
    public static class MessageReasons
    {
        public static string ResponseString(LoggerNetResponse response)
        {
            switch (response)
            {
                // Success also gets a sentence, so callers can pass any response without checking
                // for success first.
                case LoggerNetResponse.TransactionSucceeded:
                    return "The transaction succeeded.";
                case LoggerNetResponse.NetmapVersionInvalid:
                    return "The network map has changed since it was read.";
                case LoggerNetResponse.DeviceNameInvalid:
                    return "The device name is invalid or already in use.";
                case LoggerNetResponse.UnknownDevice:
                    return "The device is not in the network map.";
                case LoggerNetResponse.DeviceIsBeingEdited:
                    return "The device is being edited by another client.";
                case LoggerNetResponse.UnableToAttach:
                    return "The device cannot be attached there.";
                case LoggerNetResponse.UnknownDeviceType:
                    return "The device type is unknown.";
                case LoggerNetResponse.NameInUse:
                    return "The name is already in use.";
                case LoggerNetResponse.NothingToChange:
                    return "There is nothing to change.";
                default:
                    // The cast prints the number itself; for example, an undefined code 42 gives
                    // "Unknown response code 42.".
                    return "Unknown response code " + (uint)response + ".";
            }
        }

        public static string ResponseString(LoggerNetResponseMoveBranch response)
        {
            switch (response)
            {
                // Only the two move-specific codes have their own text; every other value of this
                // enum gets the numeric default sentence.
                case LoggerNetResponseMoveBranch.RootNotFound:
                    return "The branch to move is not in the network map.";
                case LoggerNetResponseMoveBranch.AnchorNotFound:
                    return "The anchor device is not in the network map.";
                default:
                    return "Unknown response code " + (uint)response + ".";
            }
        }

        public static string ResponseString(ProgramStatisticsResponse response)
        {
            switch (response)
            {
                case ProgramStatisticsResponse.Success:
                    return "The program statistics were read.";
                case ProgramStatisticsResponse.CommFailed:
                    return "Communication with the station failed.";
                case ProgramStatisticsResponse.InvalidSecurity:
                    return "The station's security code refused the request.";
                case ProgramStatisticsResponse.InvalidTransaction:
                    // Describes a repeated transaction number, the case that the unique numbers
                    // from GetTransNum are meant to avoid.
                    return "The transaction number is not unique.";
                case ProgramStatisticsResponse.CommsDisabled:
                    return "Communication with the station is disabled.";
                default:
                    return "Unknown response code " + (uint)response + ".";
            }
        }
    }
}
