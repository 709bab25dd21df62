/*
 * Read-only contract for build and runtime facts: debug and editor flags, data path, build number,
 * platform, per-platform flags, deployment flag and app-variant flags.
 */
using UnityEngine;

namespace PeldaRia.Configurations
{
    public interface IBuildConfig
    {
        bool IsDebug { get; }
        bool IsEditor { get; }
        string ApplicationDataPath { get; }
        string BuildNumber { get; }
        RuntimePlatform Platform { get; }
        bool IsAndroid { get; }
        bool IsIOs { get; }
        bool IsTvOs { get; }
        bool IsWin { get; }
        bool IsOsx { get; }
        bool IsDeploymentBuild { get; }
        bool IsMonitoringApp { get; }
        bool IsGarteraApp { get; }
        bool IsLorvavoApp { get; }
        bool IsMpttApp { get; }
    }
}
