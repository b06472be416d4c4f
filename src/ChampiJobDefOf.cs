/*
 * Binds the two Champi job defs by field name once defs are loaded; the static constructor flags
 * any use before that binding.
 */
using RimWorld;
using Verse;

namespace Champimod;

[DefOf]
public static class ChampiJobDefOf
{
    public static JobDef Champi_EatFromCardboardBox;

    public static JobDef Champi_EnterCardboardBox;

    static ChampiJobDefOf()
    {
        DefOfHelper.EnsureInitializedInCtor(typeof(ChampiJobDefOf));
    }
}
