/*
 * Once the starting food policies are generated, marks Unchi as disallowed in each policy's
 * filter, so pawns under those policies do not choose it as food.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace Champimod;

[HarmonyPatch(typeof(FoodRestrictionDatabase), "GenerateStartingFoodRestrictions")]
public static class ChampiFoodPolicyPatch
{
    public static void Postfix(FoodRestrictionDatabase __instance)
    {
        DisallowUnchi(__instance);
    }

    private static void DisallowUnchi(FoodRestrictionDatabase database)
    {
        // Skips the work when the database, its list or the Unchi def is missing.
        if (database?.AllFoodRestrictions == null || ChampiThingDefOf.Unchi == null)
        {
            return;
        }

        foreach (FoodPolicy policy in database.AllFoodRestrictions)
        {
            if (policy == null)
            {
                continue;
            }
            policy.filter?.SetAllow(ChampiThingDefOf.Unchi, false);
        }
    }
}
