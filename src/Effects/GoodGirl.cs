using HarmonyLib;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using Photon.Pun;
using ModdingUtils.Utils;
using UnityEngine;
using ModdingUtils.GameModes;
using EvtaLix.Core;
using Sonigon;
using static ModdingUtils.Utils.Cards;

namespace EvtaLix.Effects
{
    // Marker for the Good Girl card: a round winner holding it gets an extra pick restricted to Uncommon cards.
    public class GoodGirl : StackingEffect { }
}
