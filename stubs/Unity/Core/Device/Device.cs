// Stand-in for the Unity engine: UnityEngine.Device, the device simulator's copies of Screen and Application (imported by name only).
namespace UnityEngine.Device
{
    /// <summary>The device simulator's Screen; the program names it in a using alias only.</summary>
    public static class Screen
    {
    }

    /// <summary>The device simulator's Application; the program names it in a using alias only.</summary>
    public static class Application
    {
    }
}
