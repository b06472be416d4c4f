/*
 * Keeps a wild Champi family inside a cardboard box building as plain age records. TryStorePawn
 * destroys a wild pawn and files its age into the single adult slot or into one of three
 * fixed-length slot lists. TryFeed spends the box's stored nutrition on a pawn and drops a
 * forbidden pile of Unchi. Once per local day at hour 6, TickRare either wears down an empty box
 * or calls ReleaseMorning, which turns the stored records back into fresh pawns placed near the
 * box. Null entries mark empty slots, so each list must keep its full length.
 */
using System.Collections.Generic;
using RimWorld;
using RimWorld.Planet;
using Verse;
using Verse.AI;

namespace Champimod;

public class Building_ChampiCardboardBox : Building
{
    /// <summary>
    /// Slot counts for the three young lists; each list holds exactly this many entries, and a null
    /// entry means the slot is free.
    /// </summary>
    private const int JuvenileSlots = 3;
    private const int ThumbSlots = 3;
    private const int UjichaSlots = 6;
    /// <summary>
    /// Added to every stored age at each morning release where an adult is present.
    /// </summary>
    private const int HalfDayTicks = 30000;

    private List<ChampiStoredPawnData> juveniles = NewSlotList(JuvenileSlots);
    private List<ChampiStoredPawnData> thumbs = NewSlotList(ThumbSlots);
    private List<ChampiStoredPawnData> ujichas = NewSlotList(UjichaSlots);
    private ChampiStoredPawnData adult;
    /// <summary>
    /// Nutrition pool that TryFeed draws from. It is refilled to the settings capacity whenever an
    /// adult is stored, and a release counts as starving when the pool is 0.05 or less.
    /// </summary>
    private float storedNutrition = 60f;
    /// <summary>
    /// Local day of the last morning handling; -1 means the morning has never been handled.
    /// </summary>
    private int lastReleaseDay = -1;

    public float StoredNutrition => storedNutrition;

    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Deep.Look(ref adult, "adult");
        Scribe_Collections.Look(ref juveniles, "juveniles", LookMode.Deep);
        Scribe_Collections.Look(ref thumbs, "thumbs", LookMode.Deep);
        Scribe_Collections.Look(ref ujichas, "ujichas", LookMode.Deep);
        Scribe_Values.Look(ref storedNutrition, "storedNutrition", ChampiUtility.BoxNutritionCapacity);
        Scribe_Values.Look(ref lastReleaseDay, "lastReleaseDay", -1);

        // Saved lists may be missing or shorter than the slot count. Padding them back with nulls
        // keeps TryFillSlot and the release loops working on full-size lists.
        if (Scribe.mode == LoadSaveMode.PostLoadInit)
        {
            EnsureSlotList(ref juveniles, JuvenileSlots);
            EnsureSlotList(ref thumbs, ThumbSlots);
            EnsureSlotList(ref ujichas, UjichaSlots);
        }
    }

    public override void TickRare()
    {
        base.TickRare();
        // TickRare fires several times within the same in-game hour, so the hour check alone would
        // repeat the morning handling; lastReleaseDay limits it to once per day.
        if (Map == null || GenLocalDate.HourInteger(Map) != 6)
        {
            return;
        }

        int day = ChampiUtility.LocalDay(Map);
        if (lastReleaseDay == day)
        {
            return;
        }

        lastReleaseDay = day;
        // A box with no adult and no young decays instead of releasing anyone. For example, a box
        // with 50 hit points and 10 damage per day is destroyed on the fifth empty morning.
        if (AllSlotsEmpty())
        {
            HitPoints -= ChampiUtility.EmptyBoxDailyDamage;
            if (HitPoints <= 0)
            {
                Destroy();
            }

            return;
        }

        ReleaseMorning();
    }

    /// <summary>
    /// Succeeds only when the pool covers the whole amount and the pawn has a food need. It moves
    /// nutrition from the box to the pawn and drops Unchi sized from that amount; for example, a
    /// pool of 60 fed 0.5 leaves 59.5.
    /// </summary>
    public bool TryFeed(Pawn pawn, float nutrition)
    {
        if (storedNutrition < nutrition || pawn?.needs?.food == null)
        {
            return false;
        }

        storedNutrition -= nutrition;
        pawn.needs.food.CurLevel += nutrition;
        SpawnUnchi(pawn, ChampiUtility.UnchiCountFromNutrition(nutrition));
        return true;
    }

    /// <summary>
    /// Only wild Champi are accepted, and the pawn keeps nothing but its biological age. On any
    /// false return (adult slot taken, list full, or unknown kind), the pawn is left untouched.
    /// </summary>
    public bool TryStorePawn(Pawn pawn)
    {
        if (!ChampiUtility.IsWildChampi(pawn))
        {
            return false;
        }

        ChampiStoredPawnData data = new ChampiStoredPawnData(pawn.ageTracker.AgeBiologicalTicks);
        // The adult check comes first, so an adult never reaches the juvenile branch or the
        // def-based branches. Storing an adult also refills the pool to capacity.
        if (ChampiUtility.IsAdultChampi(pawn))
        {
            if (adult != null)
            {
                return false;
            }

            adult = data;
            storedNutrition = ChampiUtility.BoxNutritionCapacity;
        }
        else if (ChampiUtility.IsJuvenileChampi(pawn) || ChampiUtility.IsMiddleChampi(pawn))
        {
            if (!TryFillSlot(juveniles, data))
            {
                return false;
            }
        }
        else if (pawn.def == ChampiThingDefOf.Champi_Thumb)
        {
            if (!TryFillSlot(thumbs, data))
            {
                return false;
            }
        }
        else if (pawn.def == ChampiThingDefOf.Champi_Ujicha)
        {
            if (!TryFillSlot(ujichas, data))
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        // The pawn is destroyed and then dropped from the world pawns, so only the age record
        // survives; a release later builds a brand-new pawn from that record.
        pawn.Destroy();
        DiscardStoredPawn(pawn);
        return true;
    }

    /// <summary>
    /// With an adult present, every stored age advances half a day and every empty young slot gets
    /// a newborn of age 0. A box holding an adult and one juvenile therefore releases 3 + 3 + 6
    /// young. Without an adult, nothing ages and only existing young leave. Everyone, the adult
    /// included, is released still linked to this box.
    /// </summary>
    private void ReleaseMorning()
    {
        bool adultPresent = adult != null;
        bool starvingRelease = storedNutrition <= 0.05f;

        if (adultPresent)
        {
            adult.ageTicks += HalfDayTicks;
            FillAndAgeSlots(juveniles, JuvenileSlots);
            FillAndAgeSlots(thumbs, ThumbSlots);
            FillAndAgeSlots(ujichas, UjichaSlots);
        }

        // SpawnStoredPawn ignores a null record, so this line does nothing when no adult was
        // stored.
        SpawnStoredPawn(ChampiPawnKindDefOf.Champi, adult, false, starvingRelease);
        adult = null;
        ReleaseList(juveniles, ChampiPawnKindDefOf.Champi, starvingRelease);
        ReleaseList(thumbs, ChampiPawnKindDefOf.Champi_Thumb, starvingRelease);
        ReleaseList(ujichas, ChampiPawnKindDefOf.Champi_Ujicha, starvingRelease);
    }

    private bool AllSlotsEmpty()
    {
        if (adult != null)
        {
            return false;
        }

        return ListEmpty(juveniles) && ListEmpty(thumbs) && ListEmpty(ujichas);
    }

    /// <summary>
    /// A null list counts as empty.
    /// </summary>
    private static bool ListEmpty(List<ChampiStoredPawnData> list)
    {
        if (list == null)
        {
            return true;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
            {
                return false;
            }
        }

        return true;
    }

    private void ReleaseList(List<ChampiStoredPawnData> list, PawnKindDef kind, bool starvingRelease)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // Only Champi-kind records aged at least 3,600,000 ticks leave unlinked; younger ones,
            // and all thumbs and ujichas, stay bound to the box. A null slot gives false here and
            // is then skipped by SpawnStoredPawn.
            bool independentAdult = kind == ChampiPawnKindDefOf.Champi && list[i]?.ageTicks >= ChampiUtility.AdultAgeTicks;
            SpawnStoredPawn(kind, list[i], independentAdult, starvingRelease);
            list[i] = null;
        }
    }

    /// <summary>
    /// Generates a fresh pawn of the given kind and copies the stored age into both its biological
    /// and chronological age. It links the pawn to this box unless it is an independent adult.
    /// </summary>
    private void SpawnStoredPawn(PawnKindDef kind, ChampiStoredPawnData data, bool independentAdult, bool starvingRelease)
    {
        if (data == null || Map == null)
        {
            return;
        }

        Pawn pawn = PawnGenerator.GeneratePawn(kind);
        pawn.ageTracker.AgeBiologicalTicks = data.ageTicks;
        pawn.ageTracker.AgeChronologicalTicks = data.ageTicks;
        CompChampiBoxLink link = ChampiUtility.BoxLink(pawn);
        if (link != null)
        {
            link.LinkedBox = independentAdult ? null : this;
        }
        if (starvingRelease)
        {
            ApplyStarvingRelease(pawn);
        }

        // A pawn that cannot be placed near the box is destroyed. Its record is lost, because the
        // caller clears the slot either way.
        if (!GenPlace.TryPlaceThing(pawn, Position, Map, ThingPlaceMode.Near))
        {
            pawn.Destroy();
        }
    }

    /// <summary>
    /// Empties the food need and sets malnutrition to severity 0.6, adding the hediff first if the
    /// pawn lacks it.
    /// </summary>
    private static void ApplyStarvingRelease(Pawn pawn)
    {
        if (pawn.needs?.food != null)
        {
            pawn.needs.food.CurLevel = 0f;
        }

        Hediff hediff = pawn.health?.hediffSet?.GetFirstHediffOfDef(HediffDefOf.Malnutrition);
        if (hediff == null)
        {
            hediff = HediffMaker.MakeHediff(HediffDefOf.Malnutrition, pawn);
            pawn.health?.AddHediff(hediff);
        }

        hediff.Severity = 0.6f;
    }

    /// <summary>
    /// Null slots become newborn records of age 0; filled slots gain HalfDayTicks.
    /// </summary>
    private static void FillAndAgeSlots(List<ChampiStoredPawnData> list, int count)
    {
        EnsureSlotList(ref list, count);
        for (int i = 0; i < count; i++)
        {
            if (list[i] == null)
            {
                list[i] = new ChampiStoredPawnData(0L);
            }
            else
            {
                list[i].ageTicks += HalfDayTicks;
            }
        }
    }

    /// <summary>
    /// Puts data into the first null slot; returns false when every slot is taken.
    /// </summary>
    private static bool TryFillSlot(List<ChampiStoredPawnData> list, ChampiStoredPawnData data)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == null)
            {
                list[i] = data;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Drops count Unchi as one forbidden stack near the fed pawn. Nothing happens when count is 0
    /// or less, or when the box is not on a map.
    /// </summary>
    private void SpawnUnchi(Pawn pawn, int count)
    {
        if (count <= 0 || Map == null)
        {
            return;
        }

        Thing unchi = ThingMaker.MakeThing(ChampiThingDefOf.Unchi);
        unchi.stackCount = count;
        GenPlace.TryPlaceThing(unchi, pawn.Position, Map, ThingPlaceMode.Near);
        unchi.SetForbidden(true, warnOnFail: false);
    }

    private static void DiscardStoredPawn(Pawn pawn)
    {
        WorldPawns worldPawns = Find.WorldPawns;
        if (worldPawns != null && worldPawns.Contains(pawn))
        {
            worldPawns.RemoveAndDiscardPawnViaGC(pawn);
        }
    }

    /// <summary>
    /// Builds a list of count nulls; occupancy is shown by which slots are non-null, not by the
    /// list length.
    /// </summary>
    private static List<ChampiStoredPawnData> NewSlotList(int count)
    {
        List<ChampiStoredPawnData> list = new List<ChampiStoredPawnData>(count);
        for (int i = 0; i < count; i++)
        {
            list.Add(null);
        }

        return list;
    }

    /// <summary>
    /// Creates the list if it is null and pads it with nulls up to count; longer lists are left as
    /// they are.
    /// </summary>
    private static void EnsureSlotList(ref List<ChampiStoredPawnData> list, int count)
    {
        if (list == null)
        {
            list = NewSlotList(count);
        }
        while (list.Count < count)
        {
            list.Add(null);
        }
    }
}
