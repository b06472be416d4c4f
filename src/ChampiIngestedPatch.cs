/*
 * Makes a Champi leave droppings after eating. The prefix measures the nutrition the meal will
 * remove before Ingested consumes the food and passes it on through Harmony's __state. The postfix
 * turns that amount into a forbidden Unchi stack beside the eater.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace Champimod;

[HarmonyPatch(typeof(Thing), nameof(Thing.Ingested))]
public static class ChampiIngestedPatch
{
    public static void Prefix(Thing __instance, Pawn ingester, float nutritionWanted, ref float __state)
    {
        __state = 0f;
        if (!ChampiUtility.IsChampi(ingester))
        {
            return;
        }

        __state = NutritionThatWillDisappear(__instance, ingester, nutritionWanted);
    }

    public static void Postfix(Thing __instance, Pawn ingester, float __result, float __state)
    {
        if (!ChampiUtility.IsChampi(ingester) || ingester.Map == null)
        {
            return;
        }

        // The prefix estimate is used when it is positive; when it is 0, the nutrition that
        // Ingested returned is used instead.
        float nutrition = __state > 0f ? __state : __result;
        int count = ChampiUtility.UnchiCountFromNutrition(nutrition);
        if (count <= 0)
        {
            return;
        }

        Thing unchi = ThingMaker.MakeThing(ChampiThingDefOf.Unchi);
        unchi.stackCount = count;
        unchi.SetForbidden(true, warnOnFail: false);
        GenPlace.TryPlaceThing(unchi, ingester.Position, ingester.Map, ThingPlaceMode.Near);
    }

    /// <summary>
    /// For corpses, counts the nutrition of the body part that would be eaten; for other food,
    /// counts whole units. Example: at 0.05 per unit, if more units are wanted than a stack of 5
    /// holds, the result is 5 × 0.05 = 0.25.
    /// </summary>
    private static float NutritionThatWillDisappear(Thing food, Pawn ingester, float nutritionWanted)
    {
        if (food is Corpse corpse)
        {
            BodyPartRecord bodyPart = corpse.GetBestBodyPartToEat(nutritionWanted);
            return bodyPart == null ? 0f : FoodUtility.GetBodyPartNutrition(corpse, bodyPart);
        }

        ThingDef def = FoodUtility.GetFinalIngestibleDef(food);
        float singleNutrition = FoodUtility.GetNutrition(ingester, food, def);
        if (singleNutrition <= 0f)
        {
            return 0f;
        }

        int stackCount = FoodUtility.StackCountForNutrition(nutritionWanted, singleNutrition);
        stackCount = System.Math.Min(stackCount, food.stackCount);
        return stackCount * singleNutrition;
    }
}
