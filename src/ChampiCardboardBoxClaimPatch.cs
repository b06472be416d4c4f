/*
 * A second prefix on the claim designator with the same effect: a cardboard box gets a false
 * acceptance report and the original method is skipped.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace Champimod;

[HarmonyPatch(typeof(Designator_Claim), "CanDesignateThing")]
public static class ChampiCardboardBoxClaimPatch
{
    public static bool Prefix(Thing t, ref AcceptanceReport __result)
    {
        if (t is Building_ChampiCardboardBox)
        {
            __result = false;
            return false;
        }

        return true;
    }
}
