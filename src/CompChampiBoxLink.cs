/*
 * Carried by every Champi. Holds the pawn's cardboard box, saved by reference, and on each rare
 * tick runs the box life cycle: a wild adult with no box makes one where no other box stands
 * near, a linked wild Champi goes into its box at night and eats from it when hungry, and linked
 * young that stray too far are sent back near the box. A link to a destroyed box is dropped.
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

    private Building_ChampiCardboardBox linkedBox;
    /// <summary>
    /// Rare ticks counted toward the next box-making check.
    /// </summary>
    private int rareTicksSinceBoxCheck;

    public Building_ChampiCardboardBox LinkedBox
    {
        get => linkedBox;
        set => linkedBox = value;
    }

    public override void PostExposeData()
    {
        Scribe_References.Look(ref linkedBox, "linkedBox");
    }

    public override void CompTickRare()
    {
        Pawn pawn = parent as Pawn;
        if (linkedBox != null && linkedBox.Destroyed)
        {
            linkedBox = null;
        }

        if (pawn?.Map == null)
        {
            return;
        }

        if (linkedBox == null)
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
            StartJob(pawn, ChampiJobDefOf.Champi_EnterCardboardBox, linkedBox);
        }
        else if (ChampiUtility.IsWildChampi(pawn) && pawn.needs?.food?.CurCategory >= HungerCategory.Hungry)
        {
            StartJob(pawn, ChampiJobDefOf.Champi_EatFromCardboardBox, linkedBox);
        }
        else if (!ChampiUtility.IsAdultChampi(pawn) && !pawn.Position.InHorDistOf(linkedBox.Position, radius))
        {
            StartJob(pawn, JobDefOf.Goto, CellFinder.RandomClosewalkCellNear(linkedBox.Position, pawn.Map, radius));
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
            linkedBox = (Building_ChampiCardboardBox)newBox;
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
