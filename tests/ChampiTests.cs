/* Tests the mod as the game stand-in loads and ticks it: each job, patch and rule it rests on. */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace Champimod.Tests;

public class ChampiTests
{
    /// <summary>
    /// Loaded once for the whole class; only the settings test uses it, to draw its settings
    /// window.
    /// </summary>
    private static readonly Mod mod;

    /// <summary>
    /// Points the settings folder at a fresh temp directory, then climbs from the test binaries'
    /// folder to the first ancestor holding About/About.xml and loads that folder, which must yield
    /// exactly one mod; if no ancestor has it, root turns null and Path.Combine throws.
    /// </summary>
    static ChampiTests()
    {
        Mod.ConfigFolderPath = Directory.CreateTempSubdirectory().FullName;
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "About", "About.xml")))
        {
            root = Path.GetDirectoryName(root);
        }

        mod = LoadedModManager.LoadMod(root).Single();
    }

    /// <summary>
    /// xUnit builds a new instance per test, so each test starts on a fresh 30 by 30 map at tick
    /// 30000, which GenLocalDate reads as hour 12 (30000 / 2500 % 24).
    /// </summary>
    public ChampiTests()
    {
        Game.InitNewGame(30);
        Find.TickManager.TicksGame = 12 * GenDate.TicksPerHour;
    }

    private static Map Map => Find.CurrentMap;
    /// <summary>
    /// Stored and destroyed pawns are despawned and so drop out of this list, and pawns never
    /// placed are not in it at all.
    /// </summary>
    private static Pawn[] Champis => Map.things.OfType<Pawn>().Where(ChampiUtility.IsChampi).ToArray();

    /// <summary>
    /// Asks for cell (x, 0, 5); if it is taken, the stub placer picks the nearest free cell, and a
    /// false result, which is ignored, leaves the thing unspawned.
    /// </summary>
    private static T Place<T>(T thing, int x = 5) where T : Thing
    {
        GenPlace.TryPlaceThing(thing, new IntVec3(x, 0, 5), Map, ThingPlaceMode.Near);
        return thing;
    }

    private static Pawn Spawn(PawnKindDef kind, int x = 5, long age = 0L, Faction faction = null)
    {
        Pawn pawn = PawnGenerator.GeneratePawn(kind, faction);
        pawn.ageTracker.AgeBiologicalTicks = age;
        return Place(pawn, x);
    }

    /// <summary>
    /// 3600000 ticks is 60 days of 60000 ticks, one game year of biological age.
    /// </summary>
    private static Pawn Adult(int x = 5) => Spawn(ChampiPawnKindDefOf.Champi, x, 3600000L);
    private static Pawn Colonist() => Spawn(PawnKindDefOf.Colonist, 9);
    private static Building_ChampiCardboardBox Box(int x = 5) => Place((Building_ChampiCardboardBox)ThingMaker.MakeThing(ChampiThingDefOf.Champi_CardboardBox), x);
    private static CompChampiBoxLink Link(Pawn pawn) => ChampiUtility.BoxLink(pawn);

    /// <summary>
    /// Each pass ticks at least once, then stops at the first tick that starts the given hour; from
    /// noon, TickToHour(6) ends at tick 75000 (60000 + 6 * 2500), days = 4 runs on to the fourth
    /// such morning, and a call made at the target hour still waits a full day.
    /// </summary>
    private static void TickToHour(int hour, int days = 1)
    {
        for (int i = 0; i < days; i++)
        {
            do
            {
                Find.TickManager.DoSingleTick();
            }
            while (GenLocalDate.HourInteger(Map) != hour || Find.TickManager.TicksGame % GenDate.TicksPerHour != 0);
        }
    }

    /// <summary>
    /// Both filters are read as the load left them, before any test code changes them.
    /// </summary>
    [Fact]
    public void LoadKeepsUnchiOutOfRecipesAndFoodPolicies()
    {
        Assert.False(DefDatabase<RecipeDef>.AllDefsListForReading[0].defaultIngredientFilter.Allows(ChampiThingDefOf.Unchi)
            || Find.FoodRestrictionDatabase.AllFoodRestrictions[0].filter.Allows(ChampiThingDefOf.Unchi));
    }

    /// <summary>
    /// With 200 set, drawing the window must print the label with 200 through the stub slider and
    /// leave the value at 120; the static settings shared by every test are then set back to 60
    /// before a file holding 1 is read, which must come back as 20, with 10 for the damage field
    /// the file leaves out.
    /// </summary>
    [Fact]
    public void SettingsWindowShowsAndBoundsValuesAndLoadClampsThem()
    {
        StringWriter shown = new StringWriter();
        Console.SetOut(shown);
        ChampiMod.Settings.BoxNutritionCapacity = 200;
        mod.DoSettingsWindowContents(new UnityEngine.Rect(0f, 0f, 600f, 400f));
        Assert.Equal((true, 120), (shown.ToString().Contains("골판지 박스의 열량 저장량: 200"), ChampiMod.Settings.BoxNutritionCapacity));
        ChampiMod.Settings.BoxNutritionCapacity = 60;
        string path = Path.Combine(Mod.ConfigFolderPath, "edited.xml");
        File.WriteAllText(path, "<a><ModSettings Class='Champimod.ChampiSettings'><boxNutritionCapacity>1</boxNutritionCapacity></ModSettings></a>");
        ChampiSettings loaded = LoadedModManager.ReadModSettings<ChampiSettings>(path);
        Assert.Equal((20, 10), (loaded.BoxNutritionCapacity, loaded.EmptyBoxDailyDamage));
    }

    /// <summary>
    /// One wild adult goes in, is destroyed and is kept out of world pawns, where the stub
    /// Pawn.Destroy would add it; a second adult, a player-faction champi and a colonist are
    /// refused. Feeding 0.7 lifts 0.2 to 0.9 and leaves the box at 59.3, asking 60 is refused, and
    /// the eating leaves one forbidden Unchi stack of 2.
    /// </summary>
    [Fact]
    public void StoreTakesOneWildAdultAndFeedNeedsTheWholeAmount()
    {
        Building_ChampiCardboardBox box = Box();
        Pawn adult = Adult(), eater = Adult();
        Assert.True(box.TryStorePawn(adult) && adult.Destroyed && !Find.WorldPawns.Contains(adult));
        Assert.False(box.TryStorePawn(Adult()) || box.TryStorePawn(Spawn(ChampiPawnKindDefOf.Champi, faction: Faction.OfPlayer)) || box.TryStorePawn(Colonist()));
        eater.needs.food.CurLevel = 0.2f;
        Assert.True(box.TryFeed(eater, 0.7f) && !box.TryFeed(eater, 60f));
        Thing unchi = Map.listerThings.ThingsOfDef(ChampiThingDefOf.Unchi).Single();
        Assert.Equal((59.3f, 0.9f, 2, true), (box.StoredNutrition, eater.needs.food.CurLevel, unchi.stackCount, unchi.forbidden));
    }

    /// <summary>
    /// The second pawn is 30000 ticks, half a day, short of a year. The drained box is emptied by a
    /// colonist before a thumb is stored, so at 6 its thumb comes out with Malnutrition 0.6 while
    /// the full box releases 11 newborns linked to it.
    /// </summary>
    [Fact]
    public void MorningReleaseAgesTheFamilyFillsFreeSlotsFreesGrownYoungAndStarvesWhenEmpty()
    {
        Building_ChampiCardboardBox box = Box(), drained = Box(20);
        box.TryStorePawn(Adult());
        box.TryStorePawn(Spawn(ChampiPawnKindDefOf.Champi, age: 3570000L));
        drained.TryFeed(Colonist(), 60f);
        drained.TryStorePawn(Spawn(ChampiPawnKindDefOf.Champi_Thumb, 20));
        TickToHour(6);
        Assert.Equal(11, Champis.Count(p => p.ageTracker.AgeBiologicalTicks == 0L && Link(p).LinkedBox == box));
        Assert.Equal(new[] { (3600000L, false), (3630000L, true) }, Champis.Where(ChampiUtility.IsAdultChampi)
            .Select(p => (p.ageTracker.AgeBiologicalTicks, Link(p).LinkedBox == box)).OrderBy(a => a));
        Pawn thumb = Champis.Single(p => Link(p).LinkedBox == drained);
        Assert.Equal(0.6f, thumb.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.Malnutrition).Severity);
    }

    /// <summary>
    /// An empty box is expected at 40 hit points after its first morning and destroyed after four
    /// more.
    /// </summary>
    [Fact]
    public void EmptyBoxWearsDownEachMorningUntilDestroyed()
    {
        Building_ChampiCardboardBox box = Box();
        TickToHour(7);
        Assert.Equal(40, box.HitPoints);
        TickToHour(6, 4);
        Assert.True(box.Destroyed);
    }

    /// <summary>
    /// After a save, a new game and a load, the thumb's link must point at the very box instance
    /// loaded; that box is then placed on the new map, and its morning release must put 13 champi
    /// there.
    /// </summary>
    [Fact]
    public void SavedBoxKeepsItsFamilyAndTheLinkToIt()
    {
        Building_ChampiCardboardBox box = Box();
        Pawn thumb = Spawn(ChampiPawnKindDefOf.Champi_Thumb, 9);
        Link(thumb).LinkedBox = box;
        box.TryStorePawn(Adult());
        string path = Path.Combine(Mod.ConfigFolderPath, "save.xml");
        Scribe.InitSaving(path, "savegame");
        Scribe_Deep.Look(ref box, "box");
        Scribe_Deep.Look(ref thumb, "thumb");
        Scribe.FinalizeSaving();
        Game.InitNewGame(30);
        Scribe.InitLoading(path);
        Scribe_Deep.Look(ref box, "box");
        Scribe_Deep.Look(ref thumb, "thumb");
        Scribe.FinalizeLoading();
        Assert.Same(box, Link(thumb).LinkedBox);
        Place(box);
        TickToHour(6);
        Assert.Equal(13, Champis.Length);
    }

    /// <summary>
    /// A plain Building made from an ad hoc ThingDef is the control: both designators must accept
    /// it and refuse the box.
    /// </summary>
    [Fact]
    public void DesignatorsRefuseTheBoxOnly()
    {
        Thing wall = ThingMaker.MakeThing(new ThingDef { thingClass = typeof(Building) });
        Building_ChampiCardboardBox box = Box();
        Assert.Equal((false, false, true, true), (new Designator_Claim().CanDesignateThing(box).Accepted, new Designator_Deconstruct().CanDesignateThing(box).Accepted,
            new Designator_Claim().CanDesignateThing(wall).Accepted, new Designator_Deconstruct().CanDesignateThing(wall).Accepted));
    }

    /// <summary>
    /// After six mornings exactly one corpse may remain, and it must be Dessicated.
    /// </summary>
    [Fact]
    public void DessicatedChampiCorpseVanishesAndOthersStay()
    {
        Adult().Kill();
        Colonist().Kill();
        TickToHour(6, 6);
        Assert.Equal(RotStage.Dessicated, Map.things.OfType<Corpse>().Single().GetComp<CompRottable>().Stage);
    }

    /// <summary>
    /// middle is 1800000 ticks old, half a year. With a tool power of 3, an adult's hit on an
    /// ujicha must do 10, hits from an ujicha on an adult and from an adult on a colonist must do
    /// 1, and a colonist's hit on an adult keeps 3. The ujicha must take no reacting job against an
    /// adult threat while the adult and colonist do, and the exit-map giver must give the adult no
    /// job but the colonist one.
    /// </summary>
    [Fact]
    public void ChampiMeleeDamageIsFixedAndTheyFightOnlyWhatTheyCanHuntAndStay()
    {
        Pawn adult = Adult(), ujicha = Spawn(ChampiPawnKindDefOf.Champi_Ujicha), colonist = Colonist(), middle = Spawn(ChampiPawnKindDefOf.Champi, age: 1800000L);
        Assert.True(ChampiUtility.CanHuntTarget(middle, Spawn(ChampiPawnKindDefOf.Champi)) && !ChampiUtility.CanHuntTarget(middle, adult));
        // Sums what DamageWorker_AddInjury applies, so the result is the damage after the mod's
        // handling of the damage infos.
        float Hit(Pawn attacker, Pawn target) => new Verb_MeleeAttackDamage { caster = attacker, tool = new Tool { power = 3f } }
            .DamageInfosToApply(target).Sum(dinfo => new DamageWorker_AddInjury().Apply(dinfo, target));
        Assert.Equal((10f, 1f, 1f, 3f), (Hit(adult, ujicha), Hit(ujicha, adult), Hit(adult, colonist), Hit(colonist, adult)));
        (ujicha.mindState.meleeThreat, adult.mindState.meleeThreat, colonist.mindState.meleeThreat) = (adult, ujicha, adult);
        JobGiver_ReactToCloseMeleeThreat react = new JobGiver_ReactToCloseMeleeThreat();
        Assert.Equal((false, true, true), (react.TryGiveJob(ujicha) != null, react.TryGiveJob(adult) != null, react.TryGiveJob(colonist) != null));
        Assert.Equal((true, false), (new JobGiver_ExitMap().TryGiveJob(adult) == null, new JobGiver_ExitMap().TryGiveJob(colonist) == null));
    }

    /// <summary>
    /// The Unchi made by ThingMaker is never placed, so its own stack stays out of the sum of 3.
    /// The colonist's meal from the ujicha corpse must bring no thought, while the colonist's own
    /// corpse, added last to the map by Kill, gives one.
    /// </summary>
    [Fact]
    public void ChampiLeaveUnchiWhereTheyEatAndColonistsDoNotMindChampiCorpses()
    {
        Pawn adult = Adult(), colonist = Colonist();
        Thing food = ThingMaker.MakeThing(ChampiThingDefOf.Unchi);
        food.stackCount = 20;
        food.Ingested(adult, 0.5f);
        Spawn(ChampiPawnKindDefOf.Champi_Ujicha).Kill();
        Corpse corpse = Map.things.OfType<Corpse>().Single();
        corpse.Ingested(colonist, 1f);
        corpse.Ingested(adult, 1f);
        colonist.Kill();
        Assert.Equal((3, 0, 1), (Map.listerThings.ThingsOfDef(ChampiThingDefOf.Unchi).Sum(u => u.stackCount),
            FoodUtility.ThoughtsFromIngesting(colonist, corpse, null).Count, FoodUtility.ThoughtsFromIngesting(colonist, Map.things.OfType<Corpse>().Last(), null).Count));
    }

    /// <summary>
    /// Time starts 19 rare ticks before midnight (60000 - 19 * 250 = 55250), so TickToHour(0) runs
    /// the rare ticks at 55500 through 60000 without a box being made, and the 10 more up to 62500
    /// at hour 1 must make one for adult; blocked stands 3 cells from the box at x = 22 and gets
    /// none.
    /// </summary>
    [Fact]
    public void WildAdultMakesABoxEachIntervalOnlyWhereNoneStandsNear()
    {
        Pawn adult = Adult(), blocked = Adult(25);
        Box(22);
        Find.TickManager.TicksGame = GenDate.TicksPerDay - 19 * TickManager.TicksPerRare;
        TickToHour(0);
        Assert.Null(Link(adult).LinkedBox);
        TickToHour(1);
        Assert.Equal((2, true, false), (Map.listerThings.ThingsOfDef(ChampiThingDefOf.Champi_CardboardBox).Count, Link(adult).LinkedBox != null, Link(blocked).LinkedBox != null));
    }

    /// <summary>
    /// All four are linked to one box, and the ujicha and adult start 20 cells off. By 13 the
    /// hungry one has fed from the box and the ujicha has come within 10 cells while the adult has
    /// not; the fed one is still out at 19 and all four are stored by 21. Destroying the box after
    /// the 7 o'clock release must leave 13 champi, none linked.
    /// </summary>
    [Fact]
    public void LinkedChampiEatWhenHungryStayNearEnterAtNightAndDropADestroyedBox()
    {
        Building_ChampiCardboardBox box = Box();
        Pawn fed = Spawn(ChampiPawnKindDefOf.Champi_Thumb, 7), hungry = Spawn(ChampiPawnKindDefOf.Champi_Thumb, 7), stray = Spawn(ChampiPawnKindDefOf.Champi_Ujicha, 25), adult = Adult(25);
        Array.ForEach(new[] { fed, hungry, stray, adult }, p => Link(p).LinkedBox = box);
        hungry.needs.food.CurLevel = 0.1f;
        TickToHour(13);
        Assert.Equal((HungerCategory.Fed, true, true, false), (hungry.needs.food.CurCategory, box.StoredNutrition < 59.7f,
            stray.Position.InHorDistOf(box.Position, 10f), adult.Position.InHorDistOf(box.Position, 10f)));
        TickToHour(19);
        Assert.False(fed.Destroyed);
        TickToHour(21);
        Assert.True(fed.Destroyed && hungry.Destroyed && adult.Destroyed && stray.Destroyed);
        TickToHour(7);
        box.Destroy();
        TickToHour(8);
        Assert.True(Champis.Length == 13 && Champis.All(p => Link(p).LinkedBox == null));
    }
}
