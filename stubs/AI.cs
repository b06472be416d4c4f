/* Stand-in of the game's jobs (Verse.AI): drivers running toils, a job tracker, a path follower. */
using System;
using System.Collections.Generic;

namespace Verse.AI;

public enum TargetIndex { A }

public enum PathEndMode { OnCell, Touch }

public enum ToilCompleteMode { Instant, PatherArrival }

public class Job
{
    public JobDef def;
    public LocalTargetInfo targetA;
}

public static class JobMaker
{
    public static Job MakeJob(JobDef def, LocalTargetInfo targetA) => new Job { def = def, targetA = targetA };
}

public class Toil
{
    public Pawn actor;
    public Action initAction;
    public ToilCompleteMode defaultCompleteMode;
}

public static class Toils_Goto
{
    public static Toil GotoThing(TargetIndex ind, PathEndMode peMode) => GotoCell(ind, peMode);

    public static Toil GotoCell(TargetIndex ind, PathEndMode peMode)
    {
        Toil toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
        toil.initAction = () => toil.actor.pather.StartPath(toil.actor.jobs.curJob.targetA, peMode);
        return toil;
    }
}

public abstract class JobDriver
{
    public Pawn pawn;
    public Job job;
    internal IEnumerator<Toil> toils;

    public Thing TargetThingA => job.targetA.Thing;

    public abstract bool TryMakePreToilReservations(bool errorOnFailed);
    protected internal abstract IEnumerable<Toil> MakeNewToils();
}

public class JobDriver_Goto : JobDriver
{
    public override bool TryMakePreToilReservations(bool errorOnFailed) => true;

    protected internal override IEnumerable<Toil> MakeNewToils()
    {
        yield return Toils_Goto.GotoCell(TargetIndex.A, PathEndMode.OnCell);
    }
}

public class Pawn_JobTracker
{
    private readonly Pawn pawn;
    public Job curJob;
    public JobDriver curDriver;

    public Pawn_JobTracker(Pawn pawn) => this.pawn = pawn;

    public void StartJob(Job newJob)
    {
        curJob = newJob;
        curDriver = (JobDriver)Activator.CreateInstance(newJob.def.driverClass);
        curDriver.pawn = pawn;
        curDriver.job = newJob;
        // A driver whose reservations fail gets no toils, so the NextToils call below ends the job
        // at once.
        curDriver.toils = curDriver.TryMakePreToilReservations(false) ? curDriver.MakeNewToils().GetEnumerator() : null;
        NextToils();
    }

    internal void JobTrackerTick()
    {
        if (curDriver != null && !pawn.pather.Moving) NextToils();
    }

    private void NextToils()
    {
        JobDriver driver = curDriver;
        while (curDriver == driver && !pawn.Destroyed)
        {
            if (driver.toils?.MoveNext() != true)
            {
                (curJob, curDriver) = (null, null);
                return;
            }

            Toil toil = driver.toils.Current;
            toil.actor = pawn;
            toil.initAction?.Invoke();
            if (toil.defaultCompleteMode == ToilCompleteMode.PatherArrival && pawn.pather.Moving) return;
        }
    }
}

public class Pawn_PathFollower
{
    private readonly Pawn pawn;
    private IntVec3 destination;
    private PathEndMode endMode;

    public Pawn_PathFollower(Pawn pawn) => this.pawn = pawn;

    public bool Moving { get; private set; }
    private bool Arrived => endMode == PathEndMode.OnCell ? pawn.Position == destination
        : Math.Abs(pawn.Position.x - destination.x) <= 1 && Math.Abs(pawn.Position.z - destination.z) <= 1;

    public void StartPath(LocalTargetInfo dest, PathEndMode peMode)
    {
        (destination, endMode) = (dest.Cell, peMode);
        Moving = !Arrived;
    }

    internal void PatherTick()
    {
        if (!Moving) return;
        // Moves one cell per tick straight and diagonally toward the destination, ignoring terrain
        // and obstacles, unlike the game's path finder.
        pawn.Position += new IntVec3(Math.Sign(destination.x - pawn.Position.x), 0, Math.Sign(destination.z - pawn.Position.z));
        Moving = !Arrived;
    }
}

public class Pawn_MindState
{
    public Pawn meleeThreat;
}
