/*
 * Mod entry point. The constructor loads the saved settings into the static Settings field and
 * applies every Harmony patch in the assembly. The settings window then edits that same object in
 * place through sliders.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace Champimod;

public class ChampiMod : Mod
{
    public static ChampiSettings Settings;

    public ChampiMod(ModContentPack content)
        : base(content)
    {
        Settings = GetSettings<ChampiSettings>();
        new Harmony("champimod.desudesu").PatchAll();
    }

    /// <summary>
    /// Each slider returns a float, which is floored to an int and bounded by the constants in
    /// ChampiSettings. The window can therefore only produce values that the clamps in
    /// ChampiSettings.ExposeData leave unchanged.
    /// </summary>
    public override void DoSettingsWindowContents(Rect inRect)
    {
        Listing_Standard listing = new Listing_Standard();

        listing.Begin(inRect);
        // Each label shows the current value next to the slider text.
        Settings.BoundChildBoxRadius = Mathf.FloorToInt(listing.SliderLabeled(
            $"골판지 박스 중심 자/엄지/우지 배회 반경: {Settings.BoundChildBoxRadius}",
            Settings.BoundChildBoxRadius,
            ChampiSettings.MinRadius,
            ChampiSettings.MaxRadius));

        Settings.AdultBoxSpacingRadius = Mathf.FloorToInt(listing.SliderLabeled(
            $"골판지 박스 사이의 최소 거리: {Settings.AdultBoxSpacingRadius}",
            Settings.AdultBoxSpacingRadius,
            ChampiSettings.MinRadius,
            ChampiSettings.MaxRadius));

        Settings.BoxNutritionCapacity = Mathf.FloorToInt(listing.SliderLabeled(
            $"골판지 박스의 열량 저장량: {Settings.BoxNutritionCapacity}",
            Settings.BoxNutritionCapacity,
            ChampiSettings.MinBoxNutritionCapacity,
            ChampiSettings.MaxBoxNutritionCapacity));

        Settings.EmptyBoxDailyDamage = Mathf.FloorToInt(listing.SliderLabeled(
            $"빈 골판지 박스의 자연 부식: {Settings.EmptyBoxDailyDamage}",
            Settings.EmptyBoxDailyDamage,
            ChampiSettings.MinEmptyBoxDailyDamage,
            ChampiSettings.MaxEmptyBoxDailyDamage));

        Settings.BoxSearchRareTickInterval = Mathf.FloorToInt(listing.SliderLabeled(
            $"골판지 박스 생성 조건 체크 간격(rareTick): {Settings.BoxSearchRareTickInterval}",
            Settings.BoxSearchRareTickInterval,
            ChampiSettings.MinBoxSearchRareTickInterval,
            ChampiSettings.MaxBoxSearchRareTickInterval));
        listing.End();
    }

    /// <summary>
    /// Title of this mod's entry in the mod options list.
    /// </summary>
    public override string SettingsCategory()
    {
        return "참피";
    }
}
