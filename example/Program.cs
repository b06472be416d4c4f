/*
 * Does the game's part for the mod through the game stand-in: loads its Defs and assembly, binds
 * the DefOfs, constructs ChampiMod, runs the startup classes and shows the settings window. Then
 * it founds a map with one wild adult Champi, a colonist and an empty cardboard box, ticks the days
 * given on the command line (8 by default) and prints each morning; on the second morning the
 * adult hunts an ujicha, as the game's AI would have it do.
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
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "About", "About.xml")))
        {
            root = Path.GetDirectoryName(root);
        }

        Mod mod = LoadedModManager.LoadMod(root).Single();
        Console.WriteLine($"Loaded {mod.SettingsCategory()}; its settings window shows:");
        mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
        Game.InitNewGame(60);
        Map map = Find.CurrentMap;
        ThingDef unchi = ChampiThingDefOf.Unchi;
        Pawn colonist = PawnGenerator.GeneratePawn(PawnKindDefOf.Colonist, Faction.OfPlayer);
        Pawn adult = PawnGenerator.GeneratePawn(ChampiPawnKindDefOf.Champi);
        adult.ageTracker.AgeBiologicalTicks = 3600000L;
        Thing emptyBox = ThingMaker.MakeThing(ChampiThingDefOf.Champi_CardboardBox);
        GenPlace.TryPlaceThing(colonist, new IntVec3(30, 0, 30), map, ThingPlaceMode.Near);
        GenPlace.TryPlaceThing(adult, new IntVec3(15, 0, 15), map, ThingPlaceMode.Near);
        GenPlace.TryPlaceThing(emptyBox, new IntVec3(45, 0, 45), map, ThingPlaceMode.Near);
        Console.WriteLine($"Unchi allowed by the food policy: {Find.FoodRestrictionDatabase.AllFoodRestrictions[0].filter.Allows(unchi)},"
            + $" by a recipe: {DefDatabase<RecipeDef>.AllDefsListForReading[0].defaultIngredientFilter.Allows(unchi)}; the box can be claimed:"
            + $" {new Designator_Claim().CanDesignateThing(emptyBox).Accepted}, deconstructed: {new Designator_Deconstruct().CanDesignateThing(emptyBox).Accepted}");
        for (int day = 0; day < (args.Length > 0 ? int.Parse(args[0]) : 8); day++)
        {
            TickUntil(day * GenDate.TicksPerDay + 5 * GenDate.TicksPerHour);
            int outside = map.things.Count(t => ChampiUtility.IsChampi(t as Pawn));
            TickUntil(day * GenDate.TicksPerDay + 7 * GenDate.TicksPerHour);
            Pawn[] champis = map.things.OfType<Pawn>().Where(ChampiUtility.IsChampi).ToArray();
            Console.WriteLine($"Day {day} 07:00: {outside} Champi outside boxes at 05:00, {champis.Length} now, {champis.Count(p => p.ageTracker.AgeBiologicalTicks == 0L)} newborn,"
                + $" {champis.Count(p => ChampiUtility.BoxLink(p).LinkedBox?.Position.InHorDistOf(p.Position, ChampiMod.Settings.BoundChildBoxRadius) == false)} strayed;"
                + $" Unchi {map.listerThings.ThingsOfDef(unchi).Sum(u => u.stackCount)}, corpses {map.things.OfType<Corpse>().Count()}; boxes: "
                + string.Join(", ", map.listerThings.ThingsOfDef(ChampiThingDefOf.Champi_CardboardBox).Select(b => $"{b.Position} {b.HitPoints} hp")));
            if (day == 1)
            {
                Hunt(map, champis.First(ChampiUtility.IsAdultChampi), champis.First(p => p.def == ChampiThingDefOf.Champi_Ujicha), colonist);
            }
        }
    }

    private static void TickUntil(int tick)
    {
        while (Find.TickManager.TicksGame < tick)
        {
            Find.TickManager.DoSingleTick();
        }
    }

    private static void Hunt(Map map, Pawn hunter, Pawn prey, Pawn colonist)
    {
        JobGiver_ReactToCloseMeleeThreat react = new JobGiver_ReactToCloseMeleeThreat();
        prey.mindState.meleeThreat = hunter;
        hunter.mindState.meleeThreat = colonist;
        Console.Write($"  Fights back: the ujicha at the adult {react.TryGiveJob(prey) != null}, the adult at the colonist {react.TryGiveJob(hunter) != null}");
        hunter.mindState.meleeThreat = prey;
        Console.WriteLine($", the adult at the ujicha {react.TryGiveJob(hunter) != null}. The adult may leave the map: {new JobGiver_ExitMap().TryGiveJob(hunter) != null}");
        Verb_MeleeAttackDamage verb = new Verb_MeleeAttackDamage { caster = hunter, tool = new Tool { power = 3f } };
        int hits = 0;
        while (!prey.Dead)
        {
            hits += verb.DamageInfosToApply(prey).Count(dinfo => new DamageWorker_AddInjury().Apply(dinfo, prey) > 0f);
        }

        Corpse corpse = map.things.OfType<Corpse>().First();
        Console.WriteLine($"  It kills the ujicha in {hits} hits and eats {corpse.Ingested(hunter, 1f):0.##} of it; hitting the colonist for 8 it deals"
            + $" {new DamageWorker_AddInjury().Apply(new DamageInfo(8f, hunter), colonist)}; eating the corpse would give the colonist"
            + $" {FoodUtility.ThoughtsFromIngesting(colonist, corpse, corpse.def).Count} bad thoughts");
    }
}
