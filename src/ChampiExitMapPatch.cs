/*
 * Wild Champi get no exit-map job from this giver, which keeps them on the map; other pawns use
 * the original logic.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace Champimod;

[HarmonyPatch(typeof(JobGiver_ExitMap), "TryGiveJob")]
public static class ChampiExitMapPatch
{
    public static bool Prefix(Pawn pawn, ref Job __result)
    {
        if (ChampiUtility.IsWildChampi(pawn))
        {
            __result = null;
            return false;
        }

        return true;
    }
}
