/*
 * Shared Champi rules: box settings, the local day, Unchi per meal, which pawns are (wild) Champi
 * of what stage, and the fixed melee damage a Champi deals.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace Champimod;

public static class ChampiUtility
{
    /// <summary>
    /// One Unchi is dropped for each whole amount of this much nutrition eaten.
    /// </summary>
    private const float NutritionPerUnchi = 0.25f;
    /// <summary>
    /// Biological ages that make a Champi adult or middle; younger ones are juvenile.
    /// </summary>
    public const long AdultAgeTicks = 3600000L;
    private const long MiddleAgeTicks = 1800000L;
    /// <summary>
    /// Melee damage of a Champi hitting prey it can hunt, and hitting any other pawn.
    /// </summary>
    private const float HuntingMeleeDamage = 10f;
    private const float ChampiMeleeDamage = 1f;

    public static int BoxNutritionCapacity => ChampiMod.Settings.BoxNutritionCapacity;

    public static int EmptyBoxDailyDamage => ChampiMod.Settings.EmptyBoxDailyDamage;

    /// <summary>
    /// Whole local days passed on the map.
    /// </summary>
    public static int LocalDay(Map map)
    {
        return GenLocalDate.Year(map) * GenDate.DaysPerYear + GenLocalDate.DayOfYear(map);
    }

    public static int UnchiCountFromNutrition(float nutrition)
    {
        return Mathf.FloorToInt(nutrition / NutritionPerUnchi);
    }

    public static bool IsChampi(Pawn pawn)
    {
        return pawn != null && (pawn.def == ChampiThingDefOf.Champi || pawn.def == ChampiThingDefOf.Champi_Thumb || pawn.def == ChampiThingDefOf.Champi_Ujicha);
    }

    public static bool IsWildChampi(Pawn pawn)
    {
        return IsChampi(pawn) && pawn.Faction == null;
    }

    public static bool IsAdultChampi(Pawn pawn)
    {
        return pawn?.def == ChampiThingDefOf.Champi && pawn.ageTracker.AgeBiologicalTicks >= AdultAgeTicks;
    }

    public static bool IsMiddleChampi(Pawn pawn)
    {
        return pawn?.def == ChampiThingDefOf.Champi && pawn.ageTracker.AgeBiologicalTicks >= MiddleAgeTicks && !IsAdultChampi(pawn);
    }

    public static bool IsJuvenileChampi(Pawn pawn)
    {
        return pawn?.def == ChampiThingDefOf.Champi && pawn.ageTracker.AgeBiologicalTicks < MiddleAgeTicks;
    }

    public static bool IsChampiCorpse(Thing thing)
    {
        return thing is Corpse corpse && IsChampi(corpse.InnerPawn);
    }

    public static CompChampiBoxLink BoxLink(Pawn pawn)
    {
        return pawn?.GetComp<CompChampiBoxLink>();
    }

    /// <summary>
    /// Only a Champi of a lower stage than the pawn's own.
    /// </summary>
    public static bool CanHuntTarget(Pawn pawn, Pawn target)
    {
        return IsChampi(target) && Stage(target) < Stage(pawn);
    }

    public static float? FixedHuntingMeleeDamage(Pawn attacker, Pawn target)
    {
        return CanHuntTarget(attacker, target) ? HuntingMeleeDamage : null;
    }

    /// <summary>
    /// Only for a pawn the Champi cannot hunt, so never with FixedHuntingMeleeDamage.
    /// </summary>
    public static float? FixedMeleeDamage(Pawn instigator, Pawn victim)
    {
        return IsChampi(instigator) && victim != null && !CanHuntTarget(instigator, victim) ? ChampiMeleeDamage : null;
    }

    /// <summary>
    /// Ujicha 0, thumb 1, juvenile 2, middle 3, adult 4; -1 for a pawn that is not a Champi.
    /// </summary>
    private static int Stage(Pawn pawn)
    {
        return pawn?.def == ChampiThingDefOf.Champi_Ujicha ? 0
            : pawn?.def == ChampiThingDefOf.Champi_Thumb ? 1
            : IsJuvenileChampi(pawn) ? 2
            : IsMiddleChampi(pawn) ? 3
            : IsAdultChampi(pawn) ? 4 : -1;
    }
}
