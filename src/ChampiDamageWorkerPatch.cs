/*
 * Just before an injury is applied, replaces its amount with the fixed value from
 * FixedMeleeDamage; dinfo is passed by ref, so the change reaches the original method.
 */
using HarmonyLib;
using Verse;

namespace Champimod;

[HarmonyPatch(typeof(DamageWorker_AddInjury), "Apply")]
public static class ChampiDamageWorkerPatch
{
    public static void Prefix(ref DamageInfo dinfo, Thing thing)
    {
        // Either cast gives null when the instigator or the victim is not a pawn.
        Pawn instigator = dinfo.Instigator as Pawn;
        Pawn victim = thing as Pawn;
        float? fixedAmount = ChampiUtility.FixedMeleeDamage(instigator, victim);
        if (fixedAmount.HasValue)
        {
            dinfo.SetAmount(fixedAmount.Value);
        }
    }
}
