/*
 * Stops the claim and deconstruct designators from accepting a cardboard box. Each prefix sets the
 * result to false and returns false, so the original check never runs; every other thing goes
 * through the normal check.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace Champimod;

// 골판지 박스는 건물이지만 designator 쪽에서 별도로 클레임 권한을 확인할 수 있다.
[HarmonyPatch(typeof(Designator_Claim), "CanDesignateThing")]
public static class ChampiBoxClaimDesignatorPatch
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

/// <summary>
/// Same pattern for deconstruction, so the box cannot be marked for teardown.
/// </summary>
[HarmonyPatch(typeof(Designator_Deconstruct), "CanDesignateThing")]
public static class ChampiBoxDeconstructDesignatorPatch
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
