/*
 * Declares three thrust modes: toward the shooter, down, and push-pull.
 */
using UnityEngine;
using Photon.Pun;
using ModdingUtils.Extensions;
using UnboundLib.Networking;

namespace EvtaLix.Effects
{
    public enum ThrustMode
    {
        TowardShooter,
        Down,
        PushPull
    }
}
