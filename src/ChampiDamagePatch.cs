/*
 * Overrides melee damage when ChampiUtility.FixedHuntingMeleeDamage returns a value for this
 * attacker and target. Every damage info the attack would apply is rewritten to that fixed amount.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace Champimod;

[HarmonyPatch(typeof(Verb_MeleeAttackDamage), "DamageInfosToApply")]
public static class ChampiDamagePatch
{
    public static void Postfix(Verb_MeleeAttackDamage __instance, LocalTargetInfo target, ref IEnumerable<DamageInfo> __result)
    {
        Pawn attacker = __instance.CasterPawn;
        Pawn targetPawn = target.Pawn;
        float? fixedAmount = ChampiUtility.FixedHuntingMeleeDamage(attacker, targetPawn);
        if (!fixedAmount.HasValue || __result == null)
        {
            return;
        }

        __result = SetDamage(__result, fixedAmount.Value);
    }

    private static IEnumerable<DamageInfo> SetDamage(IEnumerable<DamageInfo> damageInfos, float amount)
    {
        // ToList runs the original enumeration once, up front. DamageInfo is a struct, so each
        // copy is changed in a local variable before it is yielded.
        foreach (DamageInfo infoSource in damageInfos.ToList())
        {
            DamageInfo info = infoSource;
            info.SetAmount(amount);
            yield return info;
        }
    }
}
