/*
 * Binds the Champi race defs, the cardboard box and Unchi by field name; the patches check Unchi
 * for null before using it.
 */
using RimWorld;
using Verse;

namespace Champimod;

[DefOf]
public static class ChampiThingDefOf
{
    public static ThingDef Champi;

    public static ThingDef Champi_Thumb;

    public static ThingDef Champi_Ujicha;

    public static ThingDef Champi_CardboardBox;

    public static ThingDef Unchi;

    static ChampiThingDefOf()
    {
        DefOfHelper.EnsureInitializedInCtor(typeof(ChampiThingDefOf));
    }
}
