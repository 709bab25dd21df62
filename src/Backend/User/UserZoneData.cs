/*
 * Holds one heart-rate or power zone: its color string and the absolute value parsed from "abs".
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Sydenor.Backend.User
{
    [Serializable]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class UserZoneData
    {
        public string Color;
        public int Value;
    }
}
