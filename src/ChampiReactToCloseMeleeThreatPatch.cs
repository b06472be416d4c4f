/*
 * Stops a Champi from fighting back against a melee threat it cannot hunt. When CanHuntTarget
 * rejects the threat, the giver returns no job; with no threat or a huntable one, the original
 * logic runs.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace Champimod;

[HarmonyPatch(typeof(JobGiver_ReactToCloseMeleeThreat), "TryGiveJob")]
public static class ChampiReactToCloseMeleeThreatPatch
{
    public static bool Prefix(Pawn pawn, ref Job __result)
    {
        if (!ChampiUtility.IsChampi(pawn))
        {
            return true;
        }

        Pawn target = pawn.mindState?.meleeThreat;
        if (target != null && !ChampiUtility.CanHuntTarget(pawn, target))
        {
            __result = null;
            return false;
        }

        return true;
    }
}
