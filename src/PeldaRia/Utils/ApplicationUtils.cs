/*
 * Thin wrapper that asks Unity to quit the player with the given exit code.
 */
using UnityEngine;

namespace PeldaRia.Utils
{
    public static class ApplicationUtils
    {
        public static void Quit(int exitCode = 0)
        {
            Application.Quit(exitCode);
        }
    }
}
