/*
 * After each rare rot update, a Champi corpse that has reached the dessicated stage is destroyed
 * outright rather than remaining in that stage.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace Champimod;

[HarmonyPatch(typeof(CompRottable), "CompTickRare")]
public static class ChampiCorpseRotPatch
{
    public static void Postfix(CompRottable __instance)
    {
        if (__instance == null || __instance.Stage != RotStage.Dessicated || !ChampiUtility.IsChampiCorpse(__instance.parent))
        {
            return;
        }

        __instance.parent.Destroy();
    }
}
