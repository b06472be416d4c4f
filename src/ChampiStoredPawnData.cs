/*
 * Save record for a boxed pawn that holds only its age in ticks; the empty constructor lets the
 * save system create the record during loading.
 */
using Verse;

namespace Champimod;

public class ChampiStoredPawnData : IExposable
{
    public long ageTicks;

    public ChampiStoredPawnData()
    {
    }

    public ChampiStoredPawnData(long ageTicks)
    {
        this.ageTicks = ageTicks;
    }

    public void ExposeData()
    {
        Scribe_Values.Look(ref ageTicks, "ageTicks");
    }
}
