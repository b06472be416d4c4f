/*
 * When a humanlike eats a Champi corpse, removes every resulting thought that has a negative mood
 * stage, so only neutral or positive food thoughts remain.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace Champimod;

[HarmonyPatch(typeof(FoodUtility), nameof(FoodUtility.ThoughtsFromIngesting))]
public static class ChampiIngestThoughtPatch
{
    public static void Postfix(Pawn ingester, Thing foodSource, ref List<FoodUtility.ThoughtFromIngesting> __result)
    {
        if (ingester?.RaceProps?.Humanlike != true || !ChampiUtility.IsChampiCorpse(foodSource) || __result == null)
        {
            return;
        }

        // A thought is removed if any one of its stages lowers mood; thoughts without a def or
        // without stages are kept.
        __result.RemoveAll(thought => thought.thought?.stages != null
            && thought.thought.stages.Any(stage => stage.baseMoodEffect < 0f));
    }
}
