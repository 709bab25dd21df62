/*
 * Supplies the ANT hardware interface from AntWinHwInterface.GetInterface on every platform, and
 * reports through AntPlusSupported which Unity runtime platforms take ANT+: Windows and macOS
 * players and editors, plus Android.
 */
using Sydenor.Backend.Device.Ant.HwInterface.Win;
using UnityEngine;


namespace Sydenor.Backend.Device.Ant
{
    
    public static class AntDeviceAdapterFactory
    {
        public static HwInterface.IAntHwInterface CreatePlatformHwInterface()
        {

            return AntWinHwInterface.GetInterface();
        }

        public static bool AntPlusSupported => 
            Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.Android||
            Application.platform == RuntimePlatform.OSXEditor || 
            Application.platform == RuntimePlatform.OSXPlayer || 
            Application.platform == RuntimePlatform.WindowsEditor;
    }
}
