/*
 * Does the game's part through the stand-in: loads the mod, shows its settings, then plays the days
 * given (8 by default) on a map with a wild adult Champi, a colonist and an empty box.
 */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace Champimod;

public static class Program
{
    public static void Main(string[] args)
    {
        // Starts at the build output folder and climbs one parent at a time until a folder holding
        // About/About.xml is found. If no ancestor has one, the path becomes null and Path.Combine
        // throws.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "About", "About.xml")))
        {
            root = Path.GetDirectoryName(root);
        }

        // Single throws unless the mod's Assemblies folder yields exactly one Mod subclass.
        Mod mod = LoadedModManager.LoadMod(root).Single();
        Console.WriteLine(mod.SettingsCategory());
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
        Game.InitNewGame(60);
        Map map = Find.CurrentMap;
        ThingDef unchi = ChampiThingDefOf.Unchi;
        Pawn colonist = PawnGenerator.GeneratePawn(PawnKindDefOf.Colonist, Faction.OfPlayer);
        Pawn adult = PawnGenerator.GeneratePawn(ChampiPawnKindDefOf.Champi);
        // 3600000 ticks equals ChampiUtility.AdultAgeTicks, and IsAdultChampi compares with >=, so
        // this Champi counts as adult from the first tick.
        adult.ageTracker.AgeBiologicalTicks = 3600000L;
        // No Champi is linked to this box, so the claim and deconstruct checks below see an
        // unowned box.
        Thing emptyBox = ThingMaker.MakeThing(ChampiThingDefOf.Champi_CardboardBox);
        GenPlace.TryPlaceThing(colonist, new IntVec3(30, 0, 30), map, ThingPlaceMode.Near);
        GenPlace.TryPlaceThing(adult, new IntVec3(15, 0, 15), map, ThingPlaceMode.Near);
        GenPlace.TryPlaceThing(emptyBox, new IntVec3(45, 0, 45), map, ThingPlaceMode.Near);
        // Reports whether the first food policy and the first recipe's default ingredient filter
        // allow Unchi, and whether the two designators accept the empty box.
        Console.WriteLine($"Unchi in food policy {Find.FoodRestrictionDatabase.AllFoodRestrictions[0].filter.Allows(unchi)}, in recipe {DefDatabase<RecipeDef>.AllDefsListForReading[0].defaultIngredientFilter.Allows(unchi)};"
            + $" box claimable {new Designator_Claim().CanDesignateThing(emptyBox).Accepted}, deconstructible {new Designator_Deconstruct().CanDesignateThing(emptyBox).Accepted}");
        int farthest = 0;
        // The day count comes from the first argument and is parsed again on every pass; text that
        // is not a number makes int.Parse throw.
        for (int day = 0; day < (args.Length > 0 ? int.Parse(args[0]) : 8); day++)
        {
            // TickUntil takes an absolute game tick, so each day's targets are whole days plus an
            // hour offset. For day 2 this is two days plus five hours of ticks.
            TickUntil(day * GenDate.TicksPerDay + 5 * GenDate.TicksPerHour);
            // Non-pawn things become null through the as cast, and IsChampi returns false for
            // null.
            int outside = map.things.Count(t => ChampiUtility.IsChampi(t as Pawn));
            TickUntil(day * GenDate.TicksPerDay + 7 * GenDate.TicksPerHour);
            // Taken after the 6:00 release, so these are the Champi present at 7:00.
            Pawn[] champis = map.things.OfType<Pawn>().Where(ChampiUtility.IsChampi).ToArray();
            // A newborn is a Champi whose biological age is exactly 0. The distance printed is the
            // one measured at 19:00 the day before, and it is 0 on day 0.
            Console.WriteLine($"Day {day} 7:00: {outside} Champi out at 5:00, {champis.Length} now, {champis.Count(p => p.ageTracker.AgeBiologicalTicks == 0L)} newborn;"
                + $" young at most {farthest} from their box at 19:00; Unchi {map.listerThings.ThingsOfDef(unchi).Sum(u => u.stackCount)}, corpses {map.things.OfType<Corpse>().Count()};"
                + $" boxes {string.Join(", ", map.listerThings.ThingsOfDef(ChampiThingDefOf.Champi_CardboardBox).Select(b => $"{b.Position} {b.HitPoints}hp"))}");
            if (day == 1)
            {
                // Needs at least one adult Champi and one ujicha on the map at 7:00 on day 1;
                // First throws if either is missing.
                Hunt(map, champis.First(ChampiUtility.IsAdultChampi), champis.First(p => p.def == ChampiThingDefOf.Champi_Ujicha), colonist);
            }

            TickUntil(day * GenDate.TicksPerDay + 19 * GenDate.TicksPerHour);
            // For each young Champi, this finds the smallest radius from 0 to 29 that reaches its
            // linked box, then takes the largest of those radii. First throws if a Champi is 30 or
            // more cells away. Max throws if there is no young Champi.
            farthest = map.things.OfType<Pawn>().Where(p => ChampiUtility.IsChampi(p) && !ChampiUtility.IsAdultChampi(p))
                .Max(p => Enumerable.Range(0, 30).First(r => p.Position.InHorDistOf(ChampiUtility.BoxLink(p).LinkedBox.Position, r)));
        }
    }

    /// <summary>
    /// Runs single ticks until the game reaches the absolute tick given. It does nothing if that
    /// tick has already passed.
    /// </summary>
    private static void TickUntil(int tick)
    {
        while (Find.TickManager.TicksGame < tick)
        {
            Find.TickManager.DoSingleTick();
        }
    }

    private static void Hunt(Map map, Pawn hunter, Pawn prey, Pawn colonist)
    {
        // Both the prey and the colonist get the hunter as their melee threat, so the reaction job
        // giver below has something to answer.
        JobGiver_ReactToCloseMeleeThreat react = new JobGiver_ReactToCloseMeleeThreat();
        (prey.mindState.meleeThreat, colonist.mindState.meleeThreat) = (hunter, hunter);
        Verb_MeleeAttackDamage verb = new Verb_MeleeAttackDamage { caster = hunter, tool = new Tool { power = 3f } };
        // Applies every damage info the bite yields to the prey and adds up the damage each one
        // deals.
        float damage = verb.DamageInfosToApply(prey).Sum(dinfo => new DamageWorker_AddInjury().Apply(dinfo, prey));
        Console.WriteLine($"  Adult bites ujicha for {damage}, hits colonist for {new DamageWorker_AddInjury().Apply(new DamageInfo(8f, hunter), colonist)};"
            + $" fights back: ujicha {react.TryGiveJob(prey) != null}, colonist {react.TryGiveJob(colonist) != null}; adult exits map {new JobGiver_ExitMap().TryGiveJob(hunter) != null}");
        prey.Kill();
        // Takes the first corpse among the map's things. This is the ujicha's corpse only if no
        // other corpse is on the map.
        Corpse corpse = map.things.OfType<Corpse>().First();
        // Ingested is asked for 1 nutrition. The thought count comes from the colonist's point of
        // view on the same corpse.
        Console.WriteLine($"  Adult eats {corpse.Ingested(hunter, 1f):0.##} of the ujicha's corpse; it would give a colonist {FoodUtility.ThoughtsFromIngesting(colonist, corpse, null).Count} thoughts");
    }
}
