using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// Which avatar part asset an instantiated part came from, kept on its game object.
    /// </summary>
    public class ARAvatarPartMetaData : MonoBehaviour
    {
        public string AssetId;
        public string FrameType;
        public string Gender;
    }
}
