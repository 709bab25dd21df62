/*
 * Treats a trainer as classic when its Class equals the classic_general constant, ignoring case; a
 * null Class counts as not classic.
 */
namespace Sydenor.Backend.Device.Trainers.Extensions {
	public static class TrainersExtension {
		private const string ClassicGeneral = "classic_general";

		public static bool IsClassicTrainer(this TrainerData data) {
			return data.Class?.Equals(ClassicGeneral, System.StringComparison.OrdinalIgnoreCase) ?? false;
		}
	}
}
