using PeldaRia.Utils;
using Sydenor.Backend.Device.Ant.Common;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Trainer torque data page (0x1A): event count in byte 1, wheel ticks in byte 2, wheel period
    /// in bytes 3-4 (1/2048 s) and accumulated torque in bytes 5-6 (1/32 Nm).
    /// </summary>
    public class TrainerTorqueFePageValue : FeDataPageValue
    {
        public TrainerTorqueFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.SpecificTrainerTorquePage0X1A);

            WheelTorque = new WheelTorque(data[1], data[2], BitConvertHelper.ToUInt16(data, 3), BitConvertHelper.ToUInt16(data, 5));
        }

        public WheelTorque WheelTorque { get; }
    }
}
