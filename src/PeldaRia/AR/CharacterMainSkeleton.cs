using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// The avatar's shared skeleton, set up in its prefab: the bones that parts bind to (bike and
    /// rider), the wheel bones, and the optional LOD group that parts' detail levels join.
    /// </summary>
    public class CharacterMainSkeleton : MonoBehaviour
    {
        public Transform FrontWheelBone;
        public Transform RearWheelBone;
        public LODGroup LodGroup;
        public Transform[] BonesBike;
        public Transform[] BonesCharacter;
    }
}
