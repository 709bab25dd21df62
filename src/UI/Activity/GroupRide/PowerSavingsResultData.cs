/*
 * Read-only holder for an average power and a total power savings, both fixed by the constructor;
 * they match the numeric arguments of PowerSavingsResultViewBase.Set.
 */
namespace Sydenor.UI.Activity.GroupRide
{
    public class PowerSavingsResultData
    {
        public double AveragePower { get; }
        public double TotalPowerSavings { get; }
        
        public PowerSavingsResultData(double averagePower, double totalPowerSavings)
        {
            AveragePower = averagePower;
            TotalPowerSavings = totalPowerSavings;
        }
    }
}
