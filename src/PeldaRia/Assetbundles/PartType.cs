/*
 * Serializable part kinds numbered from zero through Watch at 8.
 */
using Newtonsoft.Json;
using System;

namespace PeldaRia.Assetbundles
{
    [Serializable]
    public enum PartType
    {
        Jersey,
        Bibs,
        Helmet,
        Shoes,
        Glasses,
        Gloves,
        Socks,
        BodyType,
        Watch,
        /// <summary>
        /// Pinned to 10, so 9 stays unused and Frame, Hair and Head become 11 to 13.
        /// </summary>
        Wheels = 10,
        Frame,
        Hair,
        Head
    }
}
