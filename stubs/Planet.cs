/* Stand-in of the game's world pawns, where destroyed pawns go. */
using System.Collections.Generic;
using Verse;

namespace RimWorld.Planet;

public class WorldPawns
{
    public readonly HashSet<Pawn> pawns = new HashSet<Pawn>();

    public bool Contains(Pawn p) => pawns.Contains(p);
    public void RemoveAndDiscardPawnViaGC(Pawn p) => pawns.Remove(p);
}
