/*
 * Carried by every Champi: its cardboard box, saved by reference, and on each rare tick the box
 * life cycle: a boxless wild adult makes a box away from others, a linked wild Champi enters at
 * night and eats when hungry, strayed young go back near it, and a destroyed box is let go.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace Champimod;

public class CompChampiBoxLink : ThingComp
{
    /// <summary>
    /// Night runs from this local hour until the box releases everyone at 6.
    /// </summary>
    private const int NightStartHour = 20;
    private const int MorningReleaseHour = 6;

    public Building_ChampiCardboardBox LinkedBox;
    /// <summary>
    /// Rare ticks counted toward the next box-making check.
    /// </summary>
    private int rareTicksSinceBoxCheck;

    public override void PostExposeData()
    {
        Scribe_References.Look(ref LinkedBox, "linkedBox");
    }

    public override void CompTickRare()
    {
        Pawn pawn = parent as Pawn;
        if (LinkedBox != null && LinkedBox.Destroyed)
        {
            LinkedBox = null;
        }

        if (pawn?.Map == null)
        {
            return;
        }

        if (LinkedBox == null)
        {
            if (ChampiUtility.IsWildChampi(pawn) && ChampiUtility.IsAdultChampi(pawn)
                && ++rareTicksSinceBoxCheck >= ChampiMod.Settings.BoxSearchRareTickInterval)
            {
                rareTicksSinceBoxCheck = 0;
                TryMakeBox(pawn);
            }

            return;
        }

        int hour = GenLocalDate.HourInteger(pawn.Map);
        int radius = ChampiMod.Settings.BoundChildBoxRadius;
        if (ChampiUtility.IsWildChampi(pawn) && (hour >= NightStartHour || hour < MorningReleaseHour))
        {
            StartJob(pawn, ChampiJobDefOf.Champi_EnterCardboardBox, LinkedBox);
        }
        else if (ChampiUtility.IsWildChampi(pawn) && pawn.needs?.food?.CurCategory >= HungerCategory.Hungry)
        {
            StartJob(pawn, ChampiJobDefOf.Champi_EatFromCardboardBox, LinkedBox);
        }
        else if (!ChampiUtility.IsAdultChampi(pawn) && !pawn.Position.InHorDistOf(LinkedBox.Position, radius))
        {
            StartJob(pawn, JobDefOf.Goto, CellFinder.RandomClosewalkCellNear(LinkedBox.Position, pawn.Map, radius));
        }
    }

    /// <summary>
    /// Makes a box at or near the pawn's cell and links the pawn to it, unless a box already
    /// stands within the spacing radius.
    /// </summary>
    private void TryMakeBox(Pawn pawn)
    {
        int spacing = ChampiMod.Settings.AdultBoxSpacingRadius;
        if (pawn.Map.listerThings.ThingsOfDef(ChampiThingDefOf.Champi_CardboardBox).Any(box => box.Position.InHorDistOf(pawn.Position, spacing)))
        {
            return;
        }

        Thing newBox = ThingMaker.MakeThing(ChampiThingDefOf.Champi_CardboardBox);
        if (GenPlace.TryPlaceThing(newBox, pawn.Position, pawn.Map, ThingPlaceMode.Near))
        {
            LinkedBox = (Building_ChampiCardboardBox)newBox;
        }
    }

    /// <summary>
    /// Starts the job unless the pawn is already doing one of that def.
    /// </summary>
    private static void StartJob(Pawn pawn, JobDef def, LocalTargetInfo target)
    {
        if (pawn.CurJobDef != def)
        {
            pawn.jobs.StartJob(JobMaker.MakeJob(def, target));
        }
    }
}
