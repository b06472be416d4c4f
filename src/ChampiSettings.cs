/*
 * Stores the tunable box values. The constants give each value's allowed range, used both by the
 * settings sliders and by the clamp applied on load.
 */
using UnityEngine;
using Verse;

namespace Champimod;

public class ChampiSettings : ModSettings
{
    public const int MinRadius = 3;
    public const int MaxRadius = 20;
    public const int MinBoxNutritionCapacity = 20;
    public const int MaxBoxNutritionCapacity = 120;
    public const int MinEmptyBoxDailyDamage = 5;
    public const int MaxEmptyBoxDailyDamage = 15;
    public const int MinBoxSearchRareTickInterval = 10;
    public const int MaxBoxSearchRareTickInterval = 30;

    /// <summary>
    /// Defaults for a fresh install; each lies inside its range.
    /// </summary>
    public int BoundChildBoxRadius = 10;
    public int AdultBoxSpacingRadius = 10;
    public int BoxNutritionCapacity = 60;
    public int EmptyBoxDailyDamage = 10;
    public int BoxSearchRareTickInterval = 20;

    /// <summary>
    /// Reads or writes each value, then clamps all five into range, so a hand-edited file is pulled
    /// back into bounds. For example, a stored nutrition capacity of 200 loads as 120, and 1 loads
    /// as 20. The clamp also runs while saving, where it leaves slider-produced values unchanged.
    /// </summary>
    public override void ExposeData()
    {
        Scribe_Values.Look(ref BoundChildBoxRadius, "boundChildBoxRadius", 10);
        Scribe_Values.Look(ref AdultBoxSpacingRadius, "adultBoxSpacingRadius", 10);
        Scribe_Values.Look(ref BoxNutritionCapacity, "boxNutritionCapacity", 60);
        Scribe_Values.Look(ref EmptyBoxDailyDamage, "emptyBoxDailyDamage", 10);
        Scribe_Values.Look(ref BoxSearchRareTickInterval, "boxSearchRareTickInterval", 20);
        BoundChildBoxRadius = Mathf.Clamp(BoundChildBoxRadius, MinRadius, MaxRadius);
        AdultBoxSpacingRadius = Mathf.Clamp(AdultBoxSpacingRadius, MinRadius, MaxRadius);
        BoxNutritionCapacity = Mathf.Clamp(BoxNutritionCapacity, MinBoxNutritionCapacity, MaxBoxNutritionCapacity);
        EmptyBoxDailyDamage = Mathf.Clamp(EmptyBoxDailyDamage, MinEmptyBoxDailyDamage, MaxEmptyBoxDailyDamage);
        BoxSearchRareTickInterval = Mathf.Clamp(BoxSearchRareTickInterval, MinBoxSearchRareTickInterval, MaxBoxSearchRareTickInterval);
    }
}
