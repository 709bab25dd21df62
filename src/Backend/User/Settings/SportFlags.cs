/*
 * Obsolete flag set of sports; Cycling and Running can combine.
 */
using System;

namespace Sydenor.Backend.User.Settings
{
    [Flags]
    [Obsolete]
    public enum SportFlags
    {
        None = 0, 
        Cycling = 1, 
        Running = 2
    }    
}
