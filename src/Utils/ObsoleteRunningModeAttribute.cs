/*
 * Empty custom attribute with no members, usable only as a marker.
 */
using System;
using PeldaRia.Utils;

namespace Sydenor.Utils
{
    public class ObsoleteRunningModeAttribute : Attribute
    {
    }
}
