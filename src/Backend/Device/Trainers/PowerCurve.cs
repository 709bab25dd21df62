/*
 * Evaluates a trainer power polynomial in km/h, where coefficients[i] multiplies speed to the
 * power i.
 */
using System;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Device.Trainers
{
    public class PowerCurve
    {
        private double[] coefficients;

        public PowerCurve(double[] coefficients)
        {
            this.coefficients = coefficients;
        }

        public double GetPower(double speed)
        {
            // NaN or infinite speed gives NaN. An empty coefficient array gives 0.
            if (double.IsNaN(speed) || double.IsInfinity(speed))
            {
                return double.NaN;
            }
            // For example, with coefficients [0, 2, 0.1], 10 m/s becomes 36 km/h, and the power is
            // 72 + 129.6 = 201.6.
            speed = UnitConverter.ConvertSpeed(speed, Unit.MetersPerSecond, Unit.KilometersPerHour);
            double result = 0;
            for (int i = 0; i < this.coefficients.Length; i++)
            {
                result += Math.Pow(speed, i) * this.coefficients[i];
            }

            return result;
        }
    }
}
