/*
 * A second prefix on the deconstruct designator: a cardboard box is refused with a false report
 * and the original check is skipped.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace Champimod;

[HarmonyPatch(typeof(Designator_Deconstruct), "CanDesignateThing")]
public static class ChampiCardboardBoxDeconstructPatch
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
