/*
 * Binds the three Champi pawn kinds, used when releasing boxed pawns, by field name after defs are
 * loaded.
 */
using RimWorld;
using Verse;

namespace Champimod;

[DefOf]
public static class ChampiPawnKindDefOf
{
    public static PawnKindDef Champi;

    public static PawnKindDef Champi_Thumb;

    public static PawnKindDef Champi_Ujicha;

    static ChampiPawnKindDefOf()
    {
        DefOfHelper.EnsureInitializedInCtor(typeof(ChampiPawnKindDefOf));
    }
}
