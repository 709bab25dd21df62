namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Physical setting of the ride that devices and their commands read: rider and bike weight,
    /// wheel circumference, rolling resistance and wind.
    /// </summary>
    public interface IDeviceEnvironment
    {
        double RollingResistanceCoefficient { get; }

        /// <summary>
        /// Rider weight in kilograms.
        /// </summary>
        double UserWeight { get; }

        /// <summary>
        /// Bike weight in kilograms.
        /// </summary>
        double BikeWeight { get; }

        /// <summary>
        /// Wheel circumference in metres.
        /// </summary>
        double WheelCircumference { get; }

        /// <summary>
        /// Wind speed in metres per second, positive against the rider.
        /// </summary>
        double WindSpeed { get; }
    }
}
