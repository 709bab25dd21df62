namespace Sydenor.Backend.Device.Ant.HwInterface.Extensions
{
  public static class AntExtensions
  {
    /// <summary>
    /// Converts channel config to log string
    /// </summary>
    /// <param name="config"></param>
    /// <returns></returns>
    public static string ToLogString(this ChannelConfiguration config)
    {
      // Lets log lines be built for a missing config without a null check at each call site.
      if (config == null)
      {
        return "null";
      }
      return $"Ch#: {config.UserChannel}, Id: {config.ChannelId}";
    }
  }
}
