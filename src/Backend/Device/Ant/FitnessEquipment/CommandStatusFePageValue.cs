/*
 * Decodes the command-status page, which reports the outcome of the last control command: byte 1
 * holds that command's page id and byte 3 its status. Only a passed status makes ReadStatus
 * rebuild the matching power, wind or track parameters from the raw bytes.
 * ToDeviceCommandResponseCode maps the status onto the device layer's response codes.
 */
using System.Linq;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class CommandStatusFePageValue : BaseFePageValue
    {
        public PowerParams TargetPower { get; private set; }
        public TrackParams TargetTrack { get; private set; }
        public WindParams WindParams { get; private set; }
        
        public FePage LastCommandId { get; }
        public CommandStatus CommandStatus { get; }

        public CommandStatusFePageValue(byte[] data) : base(data)
        {
            CheckPage(AntPlusCommonPage.CommandStatusResponse0X47);
            LastCommandId = (FePage) BitConvertHelper.ToUInt8(data, 1);
            CommandStatus = (CommandStatus) BitConvertHelper.ToUInt8(data, 3);

            // For any status other than Pass, TargetPower, TargetTrack and WindParams all stay
            // null.
            if (CommandStatus == CommandStatus.Pass)
            {
                ReadStatus(LastCommandId);
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            // Pending and Uninitialized count as failures just like Fail and Rejected. A status
            // value with no named case throws.
            switch (CommandStatus)
            {
                case CommandStatus.Pass:
                    return CommandResponseCode.Success;
                case CommandStatus.NotSupported:
                    return CommandResponseCode.NotSupported;
                case CommandStatus.Fail:
                case CommandStatus.Rejected:
                case CommandStatus.Pending:
                case CommandStatus.Uninitialized:
                    return CommandResponseCode.OperationFailed;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(CommandStatus), $"Unknown command response: {CommandStatus}");
            }
        }

        private void ReadStatus(FePage pages)
        {
            switch (pages)
            {
                case FePage.TargetPowerControlPage0X31:
                    // Each parameter object is built from the raw page without byte 0. A command
                    // id other than these three control pages leaves all three properties null.
                    TargetPower = new PowerParams(RawData.Skip(1).ToArray());
                    break;
                case FePage.WindResistanceControlPage0X32:
                    WindParams = new WindParams(RawData.Skip(1).ToArray());
                    break;
                case FePage.TrackResistanceControlPage0X33:
                    TargetTrack = new TrackParams(RawData.Skip(1).ToArray());
                    break;
            }
        }
    }
}
