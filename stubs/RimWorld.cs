/* Stand-in of the game methods the mod patches (not inlined), DefOfs and game defs. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI;

namespace RimWorld;

public struct AcceptanceReport
{
    public bool Accepted;

    public static implicit operator AcceptanceReport(bool accepted) => new AcceptanceReport { Accepted = accepted };
}

public class Designator_Claim
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual AcceptanceReport CanDesignateThing(Thing t) => t is Building && t.Faction != Faction.OfPlayer;
}

public class Designator_Deconstruct
{
    /// <summary>
    /// Accepts any building, whereas the game's designator also checks the building's faction and
    /// whether it can be deconstructed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual AcceptanceReport CanDesignateThing(Thing t) => t is Building;
}

public enum RotStage { Fresh, Rotting, Dessicated }

public class CompProperties_Rottable : CompProperties
{
    public CompProperties_Rottable() => compClass = typeof(CompRottable);
}

public class CompRottable : ThingComp
{
    private const int TicksToRotStart = 150000, TicksToDessicated = 300000;
    public float rotProgress;

    public RotStage Stage => rotProgress >= TicksToDessicated ? RotStage.Dessicated : rotProgress >= TicksToRotStart ? RotStage.Rotting : RotStage.Fresh;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void CompTickRare() => rotProgress += TickManager.TicksPerRare;
}

public class Verb_MeleeAttackDamage
{
    public Thing caster;
    public Tool tool;

    public Pawn CasterPawn => caster as Pawn;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual IEnumerable<DamageInfo> DamageInfosToApply(LocalTargetInfo target)
    {
        // Yields one damage info with only the tool's power, with none of the game's damage
        // multipliers or extra effects.
        yield return new DamageInfo(tool.power, caster);
    }
}

public class JobGiver_ExitMap
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual Job TryGiveJob(Pawn pawn) => JobMaker.MakeJob(JobDefOf.Goto, new IntVec3(0, 0, pawn.Position.z));
}

public class JobGiver_ReactToCloseMeleeThreat
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual Job TryGiveJob(Pawn pawn) =>
        pawn.mindState.meleeThreat == null ? null : JobMaker.MakeJob(JobDefOf.AttackMelee, pawn.mindState.meleeThreat);
}

public class FoodPolicy
{
    public ThingFilter filter = new ThingFilter();
}

public class FoodRestrictionDatabase
{
    public List<FoodPolicy> AllFoodRestrictions = new List<FoodPolicy>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateStartingFoodRestrictions()
    {
        FoodPolicy lavish = new FoodPolicy();
        DefDatabase<ThingDef>.AllDefsListForReading.FindAll(d => d.ingestible != null).ForEach(d => lavish.filter.SetAllow(d, true));
        AllFoodRestrictions.Add(lavish);
    }
}

public static class FoodUtility
{
    public struct ThoughtFromIngesting
    {
        public ThoughtDef thought;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<ThoughtFromIngesting> ThoughtsFromIngesting(Pawn ingester, Thing foodSource, ThingDef foodDef) =>
        ingester.RaceProps.Humanlike && foodSource is Corpse ? new List<ThoughtFromIngesting> { new ThoughtFromIngesting { thought = ThoughtDefOf.AteCorpse } }
        : new List<ThoughtFromIngesting>();

    public static ThingDef GetFinalIngestibleDef(Thing foodSource) => foodSource.def;
    public static float GetNutrition(Pawn eater, Thing food, ThingDef def) => def.Stat("Nutrition", 0f);
    public static int StackCountForNutrition(float wanted, float single) => Math.Max(1, (int)Math.Round(wanted / single));
    public static float GetBodyPartNutrition(Corpse corpse, BodyPartRecord part) => GetNutrition(null, corpse, corpse.def) * part.coverage;
}

public static class ForbidUtility
{
    public static void SetForbidden(this Thing t, bool value, bool warnOnFail = true) => t.forbidden = value;
}

public class ThoughtDef : Def
{
    public List<ThoughtStage> stages = new List<ThoughtStage>();
}

public class ThoughtStage
{
    public float baseMoodEffect;
}

public class Faction
{
    public static readonly Faction OfPlayer = new Faction();
}

public enum HungerCategory { Fed, Hungry, UrgentlyHungry, Starving }

public class Need_Food
{
    public const float TicksPerFullFall = 30000f;
    private readonly Pawn pawn;
    private float curLevel;

    public Need_Food(Pawn pawn) => this.pawn = pawn;

    public float MaxLevel => pawn.BodySize;
    public float CurLevel { get => curLevel; set => curLevel = Math.Max(0f, Math.Min(MaxLevel, value)); }
    public float NutritionWanted => MaxLevel - CurLevel;
    public HungerCategory CurCategory => curLevel <= 0f ? HungerCategory.Starving : curLevel < 0.15f * MaxLevel ? HungerCategory.UrgentlyHungry
        : curLevel < 0.3f * MaxLevel ? HungerCategory.Hungry : HungerCategory.Fed;
}

[AttributeUsage(AttributeTargets.Class)]
public class DefOf : Attribute
{
}

public static class DefOfHelper
{
    private static bool bindingNow;

    public static void RebindAllDefOfs()
    {
        bindingNow = true;
        foreach (FieldInfo field in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(DefOf))).SelectMany(t => t.GetFields()))
        {
            // A DefOf field with no matching def is set to null silently; the game logs an error
            // for it.
            field.SetValue(null, DefDatabase.GetNamed(field.FieldType, field.Name));
        }

        bindingNow = false;
    }

    public static void EnsureInitializedInCtor(Type defOf)
    {
        if (!bindingNow) Console.Error.WriteLine($"Uninitialized DefOf {defOf.Name} used.");
    }
}

[DefOf]
public static class HediffDefOf
{
    public static HediffDef Malnutrition;
}

[DefOf]
public static class ThoughtDefOf
{
    public static ThoughtDef AteCorpse;
}

[DefOf]
public static class JobDefOf
{
    public static JobDef Goto, AttackMelee;
}

[DefOf]
public static class PawnKindDefOf
{
    public static PawnKindDef Colonist;
}

public static class CoreDefs
{
    public static IEnumerable<Def> Make()
    {
        ThingDef human = new ThingDef { defName = "Human", thingClass = typeof(Pawn), race = new RaceProperties { Humanlike = true } };
        return new Def[]
        {
            human,
            new PawnKindDef { defName = "Colonist", race = human },
            new HediffDef { defName = "Malnutrition" },
            new ThoughtDef { defName = "AteCorpse", stages = { new ThoughtStage { baseMoodEffect = -6f } } },
            new JobDef { defName = "Goto", driverClass = typeof(JobDriver_Goto) },
            new JobDef { defName = "AttackMelee" },
            new RecipeDef { defName = "CookMealSimple" }
        };
    }
}
