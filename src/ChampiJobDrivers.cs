/*
 * The two cardboard box jobs. Each walks the Champi to its box (target A); entering then stores
 * the pawn in the box, and eating feeds it the nutrition its food need lacks.
 */
using System.Collections.Generic;
using Verse.AI;

namespace Champimod;

public class JobDriver_ChampiEnterCardboardBox : JobDriver
{
    public override bool TryMakePreToilReservations(bool errorOnFailed)
    {
        return true;
    }

    protected override IEnumerable<Toil> MakeNewToils()
    {
        yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch);
        yield return new Toil { initAction = () => ((Building_ChampiCardboardBox)TargetThingA).TryStorePawn(pawn) };
    }
}

public class JobDriver_ChampiEatFromCardboardBox : JobDriver
{
    public override bool TryMakePreToilReservations(bool errorOnFailed)
    {
        return true;
    }

    protected override IEnumerable<Toil> MakeNewToils()
    {
        yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch);
        yield return new Toil { initAction = () => ((Building_ChampiCardboardBox)TargetThingA).TryFeed(pawn, pawn.needs.food.NutritionWanted) };
    }
}
