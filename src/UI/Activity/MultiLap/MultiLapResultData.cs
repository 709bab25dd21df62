/*
 * Holds the best and average lap times of a multi-lap result as read-only values set once by the
 * constructor.
 */
namespace Sydenor.UI.Activity.MultiLap
{
  public class MultiLapResultData
  {
    public double AverageLapTime { get; private set; }
    public double BestLapTime { get; private set; }

    public MultiLapResultData(double bestLap, double averageLap)
    {
      BestLapTime = bestLap;
      AverageLapTime = averageLap;
    }
  }
}
