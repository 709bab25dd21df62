/*
 * Plain data holder grouping a trainer's name, resistance level, brand, tire size and trainer data
 * in public, mutable fields.
 */
using Sydenor.Backend.Device.Trainers;
using Sydenor.UI.Device.TireSize;

namespace Sydenor.Backend.Device.ClassicTrainers {
    public class ClassicTrainerHelper {
        public string Name;
        public string ResistanceLevel;
        public string Brand;
        public TireSize TireSize;
        public TrainerData TrainerData;
    }
}
