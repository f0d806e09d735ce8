// Cards that import EvtaLix.Util write the bare name Rarity for the game's CardInfo.Rarity.
global using Rarity = CardInfo.Rarity;

namespace EvtaLix.Util { }

// CardShark.cs and MirrorMatch.cs import EvtaLix.Utils but use nothing from it.
namespace EvtaLix.Utils { }
