/*
 * Tire size as an immutable pair of name and circumference, plus a plain field-based twin. Each
 * From converts one into the other, maps null to null, and copies both values unchanged.
 */
namespace Sydenor.UI.Device.TireSize
{
    public class TireSize
    {
        public string Name { get; }
        public int Circumference { get; }

        public TireSize(string name, int circumference)
        {
            Name = name;
            Circumference = circumference;
        }

        public static TireSize From(TireSizeData data) => data != null ? new TireSize(data.Name, data.Circumference) : null;
    }

    public class TireSizeData
    {
        public string Name;
        public int Circumference;

        public static TireSizeData From(TireSize tireSize) => tireSize != null
            ? new TireSizeData { Name = tireSize.Name, Circumference = tireSize.Circumference }
            : null;
    }
}
