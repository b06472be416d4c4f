/*
 * After startup loading finishes, removes Unchi from the default ingredient filter of every
 * recipe, so new bills start out refusing it.
 */
using RimWorld;
using Verse;

namespace Champimod;

[StaticConstructorOnStartup]
public static class ChampiRecipeDefaults
{
    static ChampiRecipeDefaults()
    {
        // Deferred until loading ends so that the recipe list is complete.
        LongEventHandler.ExecuteWhenFinished(DisallowUnchiFromDefaultIngredientFilters);
    }

    private static void DisallowUnchiFromDefaultIngredientFilters()
    {
        ThingDef unchi = ChampiThingDefOf.Unchi;
        if (unchi == null)
        {
            return;
        }

        foreach (RecipeDef recipe in DefDatabase<RecipeDef>.AllDefsListForReading)
        {
            recipe.defaultIngredientFilter?.SetAllow(unchi, false);
        }
    }
}
