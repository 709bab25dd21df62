/*
 * Kinds of virtual rider: another person, own personal best, or leader.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public enum VirtualRiderType
    {
        AnotherPerson, 
        MyPersonalBest, 
        VirtualLeader
    }
}
