/* Stand-in of the game's core (Verse): defs, things, pawns, a map, ticks, time. */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using RimWorld.Planet;
using Verse.AI;

namespace Verse;

public class Def
{
    public string defName;
}

public class ThingDef : Def
{
    public Type thingClass = typeof(Thing);
    public List<CompProperties> comps = new List<CompProperties>();
    public Dictionary<string, float> statBases = new Dictionary<string, float>();
    public RaceProperties race;
    public IngestibleProperties ingestible;

    public float Stat(string stat, float fallback) => statBases.TryGetValue(stat, out float v) ? v : fallback;
}

public class RaceProperties
{
    public bool Humanlike;
    public float baseBodySize = 1f;
    public ThingDef corpseDef;
}

public class IngestibleProperties
{
}

public class PawnKindDef : Def
{
    public ThingDef race;
}

public class HediffDef : Def
{
}

public class JobDef : Def
{
    public Type driverClass;
}

public class RecipeDef : Def
{
    public ThingFilter defaultIngredientFilter = new ThingFilter();
}

public class ThingFilter
{
    private readonly HashSet<ThingDef> allowed = new HashSet<ThingDef>();

    public void SetAllow(ThingDef def, bool allow) => _ = allow ? allowed.Add(def) : allowed.Remove(def);
    public bool Allows(ThingDef def) => allowed.Contains(def);
}

public class CompProperties
{
    public Type compClass = typeof(ThingComp);
}

public class ThingComp
{
    public ThingWithComps parent;
    public CompProperties props;

    public virtual void CompTickRare() { }
    public virtual void PostExposeData() { }
}

public class Thing : IExposable, ILoadReferenceable
{
    private static int nextId;
    public ThingDef def;
    public int thingIDNumber = ++nextId, stackCount = 1, HitPoints;
    public bool forbidden, Destroyed;
    public IntVec3 Position;
    public Map Map;

    public Faction Faction { get; private set; }
    public bool Spawned => Map != null;

    public void SetFaction(Faction faction) => Faction = faction;
    public virtual void PostMake() => HitPoints = (int)def.Stat("MaxHitPoints", 100f);
    public virtual void Tick() { }
    public virtual void TickRare() { }
    public string GetUniqueLoadID() => "Thing_" + def.defName + thingIDNumber;

    public void DeSpawn()
    {
        Map?.things.Remove(this);
        Map = null;
    }

    public virtual void Destroy()
    {
        DeSpawn();
        Destroyed = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float Ingested(Pawn ingester, float nutritionWanted)
    {
        float nutrition = IngestedCalculateAmounts(nutritionWanted);
        ingester.needs.food.CurLevel += nutrition;
        return nutrition;
    }

    protected virtual float IngestedCalculateAmounts(float nutritionWanted)
    {
        float single = FoodUtility.GetNutrition(null, this, def);
        int count = Math.Min(stackCount, FoodUtility.StackCountForNutrition(nutritionWanted, single));
        stackCount -= count;
        if (stackCount <= 0) Destroy();
        return count * single;
    }

    public virtual void ExposeData()
    {
        string defName = def?.defName;
        Scribe_Values.Look(ref defName, "def");
        Scribe_Values.Look(ref thingIDNumber, "id");
        Scribe_Values.Look(ref HitPoints, "health");
        if (Scribe.mode == LoadSaveMode.LoadingVars) def = (ThingDef)DefDatabase.GetNamed(typeof(ThingDef), defName);
    }
}

public class ThingWithComps : Thing
{
    public List<ThingComp> comps = new List<ThingComp>();

    public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

    public override void PostMake()
    {
        base.PostMake();
        InitializeComps();
    }

    private void InitializeComps() => comps = def.comps.Select(p =>
    {
        ThingComp comp = (ThingComp)Activator.CreateInstance(p.compClass);
        comp.parent = this;
        comp.props = p;
        return comp;
    }).ToList();

    public override void TickRare() => comps.ForEach(c => c.CompTickRare());

    public override void ExposeData()
    {
        base.ExposeData();
        if (Scribe.mode == LoadSaveMode.LoadingVars) InitializeComps();
        comps.ForEach(c => c.PostExposeData());
    }
}

public class Building : ThingWithComps
{
}

public class Pawn : ThingWithComps
{
    private const float WanderChancePerTick = 0.002f;
    public PawnKindDef kindDef;
    public bool Dead;
    public Pawn_AgeTracker ageTracker = new Pawn_AgeTracker();
    public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
    public Pawn_HealthTracker health = new Pawn_HealthTracker();
    public Pawn_MindState mindState = new Pawn_MindState();
    public Pawn_JobTracker jobs;
    public Pawn_PathFollower pather;

    public Pawn()
    {
        needs.food = new Need_Food(this);
        jobs = new Pawn_JobTracker(this);
        pather = new Pawn_PathFollower(this);
    }

    public RaceProperties RaceProps => def.race;
    public float BodySize => def.race.baseBodySize;
    public JobDef CurJobDef => jobs.curJob?.def;

    public override void Tick()
    {
        // Food falls by MaxLevel / TicksPerFullFall on every tick here, unlike the game, which
        // updates needs in steps every 150 ticks.
        needs.food.CurLevel -= needs.food.MaxLevel / Need_Food.TicksPerFullFall;
        pather.PatherTick();
        jobs.JobTrackerTick();
        if (!Spawned || jobs.curJob != null || !Rand.Chance(WanderChancePerTick)) return;
        IntVec3 step = Position + new IntVec3(Rand.Range(-1, 2), 0, Rand.Range(-1, 2));
        if (Map.InBounds(step)) Position = step;
    }

    public override void Destroy()
    {
        base.Destroy();
        Find.WorldPawns.pawns.Add(this);
    }

    public void Kill()
    {
        Corpse corpse = (Corpse)ThingMaker.MakeThing(RaceProps.corpseDef);
        corpse.InnerPawn = this;
        GenPlace.TryPlaceThing(corpse, Position, Map, ThingPlaceMode.Near);
        Dead = true;
        DeSpawn();
    }
}

public class Pawn_AgeTracker
{
    public long AgeBiologicalTicks, AgeChronologicalTicks;
}

public class Pawn_NeedsTracker
{
    public Need_Food food;
}

public class Pawn_HealthTracker
{
    public HediffSet hediffSet = new HediffSet();

    public void AddHediff(Hediff hediff) => hediffSet.hediffs.Add(hediff);
}

public class HediffSet
{
    public List<Hediff> hediffs = new List<Hediff>();

    public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
}

public class Hediff
{
    public HediffDef def;
    public float Severity;
}

public static class HediffMaker
{
    /// <summary>
    /// The pawn argument is ignored and Severity stays 0 here, unlike the game, which sets the
    /// hediff's pawn and starts it at its def's initial severity.
    /// </summary>
    public static Hediff MakeHediff(HediffDef def, Pawn pawn) => new Hediff { def = def };
}

public class BodyPartRecord
{
    public float coverage;
}

public class Corpse : ThingWithComps
{
    private readonly List<BodyPartRecord> notEaten = Enumerable.Range(0, 4).Select(i => new BodyPartRecord { coverage = 0.25f }).ToList();
    public Pawn InnerPawn;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public BodyPartRecord GetBestBodyPartToEat(float nutritionWanted) => notEaten.FirstOrDefault();

    protected override float IngestedCalculateAmounts(float nutritionWanted)
    {
        BodyPartRecord part = GetBestBodyPartToEat(nutritionWanted);
        if (part == null) return 0f;
        notEaten.Remove(part);
        if (notEaten.Count == 0) Destroy();
        return FoodUtility.GetBodyPartNutrition(this, part);
    }
}

public record struct IntVec3(int x, int y, int z)
{
    public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
    public override string ToString() => $"({x}, {y}, {z})";

    public bool InHorDistOf(IntVec3 other, float maxDist) => (x - other.x) * (x - other.x) + (z - other.z) * (z - other.z) <= maxDist * maxDist;
}

public struct LocalTargetInfo
{
    private IntVec3 cell;

    public Thing Thing { get; private set; }
    public Pawn Pawn => Thing as Pawn;
    public IntVec3 Cell => Thing?.Position ?? cell;

    public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo { Thing = t };
    public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo { cell = c };
}

public struct DamageInfo
{
    public DamageInfo(float amount, Thing instigator) => (Amount, Instigator) = (amount, instigator);

    public float Amount { get; private set; }
    public Thing Instigator { get; }

    public void SetAmount(float amount) => Amount = amount;
}

public class DamageWorker_AddInjury
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual float Apply(DamageInfo dinfo, Thing thing)
    {
        thing.HitPoints -= (int)Math.Ceiling(dinfo.Amount);
        if (thing.HitPoints <= 0 && thing is Pawn pawn) pawn.Kill();
        else if (thing.HitPoints <= 0) thing.Destroy();
        return dinfo.Amount;
    }
}

public class Tool
{
    public float power;
}

public enum ThingPlaceMode { Near }

public class Map
{
    public readonly int Size;
    public readonly List<Thing> things = new List<Thing>();

    public Map(int size) => Size = size;

    public Map listerThings => this;

    public List<Thing> ThingsOfDef(ThingDef def) => things.FindAll(t => t.def == def);
    public bool InBounds(IntVec3 c) => c.x >= 0 && c.z >= 0 && c.x < Size && c.z < Size;
}

public static class ThingMaker
{
    public static Thing MakeThing(ThingDef def)
    {
        Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
        thing.def = def;
        thing.PostMake();
        return thing;
    }
}

public static class PawnGenerator
{
    public static Pawn GeneratePawn(PawnKindDef kind, Faction faction = null)
    {
        Pawn pawn = (Pawn)ThingMaker.MakeThing(kind.race);
        pawn.kindDef = kind;
        pawn.SetFaction(faction);
        pawn.needs.food.CurLevel = pawn.needs.food.MaxLevel;
        return pawn;
    }
}

public static class GenPlace
{
    public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
    {
        // Searches only the 21 by 21 square round center, nearest ring first, and never merges a
        // stack into another, unlike the game, which can absorb an item into a matching stack on
        // the cell.
        IntVec3? cell = Enumerable.Range(0, 441).Select(i => center + new IntVec3(i % 21 - 10, 0, i / 21 - 10)).Cast<IntVec3?>()
            .OrderBy(c => Math.Max(Math.Abs(c.Value.x - center.x), Math.Abs(c.Value.z - center.z)))
            .FirstOrDefault(c => map.InBounds(c.Value) && !map.things.Any(t => t.Position == c && (t is Building || !(t is Pawn || thing is Pawn))));
        if (cell == null) return false;
        (thing.Position, thing.Map) = (cell.Value, map);
        map.things.Add(thing);
        return true;
    }
}

public static class CellFinder
{
    /// <summary>
    /// Takes any in-bounds cell within radius with no walkability check, unlike the game, which
    /// needs a standable cell reachable from root.
    /// </summary>
    public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius)
    {
        IntVec3 c;
        do
        {
            c = root + new IntVec3(Rand.Range(-radius, radius + 1), 0, Rand.Range(-radius, radius + 1));
        }
        while (!map.InBounds(c) || !c.InHorDistOf(root, radius));

        return c;
    }
}

public static class Rand
{
    private static readonly Random random = new Random(0);

    public static int Range(int min, int max) => random.Next(min, max);
    public static bool Chance(float chance) => random.NextDouble() < chance;
}

public class Game
{
    public TickManager tickManager = new TickManager();
    public WorldPawns worldPawns = new WorldPawns();
    public FoodRestrictionDatabase foodRestrictionDatabase = new FoodRestrictionDatabase();
    public Map CurrentMap;

    public static void InitNewGame(int mapSize)
    {
        Current.Game = new Game { CurrentMap = new Map(mapSize) };
        Current.Game.foodRestrictionDatabase.GenerateStartingFoodRestrictions();
    }
}

public static class Current
{
    public static Game Game;
}

public static class Find
{
    public static WorldPawns WorldPawns => Current.Game.worldPawns;
    public static TickManager TickManager => Current.Game.tickManager;
    public static Map CurrentMap => Current.Game.CurrentMap;
    public static FoodRestrictionDatabase FoodRestrictionDatabase => Current.Game.foodRestrictionDatabase;
}

public class TickManager
{
    public const int TicksPerRare = 250;
    public int TicksGame;

    public void DoSingleTick()
    {
        TicksGame++;
        // Every spawned thing gets Tick each tick and TickRare on each 250th tick, unlike the
        // game, which ticks a thing only at its def's rate and spreads rare ticks across the
        // interval.
        foreach (Thing thing in Find.CurrentMap.things.ToList())
        {
            if (thing.Spawned) thing.Tick();
            if (thing.Spawned && TicksGame % TicksPerRare == 0) thing.TickRare();
        }
    }
}

public static class GenDate
{
    public const int TicksPerHour = 2500, TicksPerDay = 60000, DaysPerYear = 60;
}

public static class GenLocalDate
{
    /// <summary>
    /// The map argument is ignored, so all maps share one clock, unlike the game, which shifts
    /// local time by the map's longitude.
    /// </summary>
    public static int HourInteger(Map map) => Find.TickManager.TicksGame / GenDate.TicksPerHour % 24;
    public static int DayOfYear(Map map) => Find.TickManager.TicksGame / GenDate.TicksPerDay % GenDate.DaysPerYear;
    public static int Year(Map map) => 5500 + Find.TickManager.TicksGame / GenDate.TicksPerDay / GenDate.DaysPerYear;
}

public class Listing_Standard
{
    public void Begin(UnityEngine.Rect rect) { }
    public void End() { }

    /// <summary>
    /// Writes the label to the console and returns val clamped, drawing nothing, unlike the game,
    /// which draws a slider and returns the dragged value.
    /// </summary>
    public float SliderLabeled(string label, float val, float min, float max)
    {
        Console.WriteLine(label);
        return Math.Max(min, Math.Min(max, val));
    }
}
