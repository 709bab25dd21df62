/*
 * Holds the four values of a simulation-mode resistance setting and turns them into bytes for
 * BaseParams. The command-based constructor takes slope and wind coefficient from the command, and
 * rolling resistance and weight from the environment.
 */
using JetBrains.Annotations;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.LorvaVo {
	public class SimModeParams : BaseParams {
		public double Slope { get; }
		public double RollingResistanceCoefficient { get; }
		public double WindResistanceCoefficient { get; }
		public double Weight { get; }

		// ReSharper disable once SuggestBaseTypeForParameter
		public SimModeParams([NotNull] SimModeParameters parameters, [NotNull] IDeviceEnvironment environment)
			: this(parameters.Slope, environment.RollingResistanceCoefficient, parameters.WindResistanceCoefficient, environment.UserWeight) {
		}

		public SimModeParams(double slope, double rollingResistanceCoefficient, double windResistanceCoefficient, double weight) {
			Slope = slope;
			RollingResistanceCoefficient = rollingResistanceCoefficient;
			WindResistanceCoefficient = windResistanceCoefficient;
			Weight = weight;
		}

		/// <summary>
		/// The write order fixes the byte layout: slope, rolling resistance, wind, then weight.
		/// </summary>
		protected override byte[] GenerateBytes() {
			var writer = new MemoryStreamWriter();
			writer.Write(Slope);
			writer.Write(RollingResistanceCoefficient);
			writer.Write(WindResistanceCoefficient);
			writer.Write(Weight);

			return writer.GetBytes();
		}

		public override int GetHashCode() {
			// unchecked lets the multiply-by-397 and XOR combination wrap on overflow instead of
			// throwing in a checked build.
			unchecked {
				var hashCode = Slope.GetHashCode();
				hashCode = (hashCode * 397) ^ RollingResistanceCoefficient.GetHashCode();
				hashCode = (hashCode * 397) ^ WindResistanceCoefficient.GetHashCode();
				hashCode = (hashCode * 397) ^ Weight.GetHashCode();
				return hashCode;
			}
		}
	}
}
