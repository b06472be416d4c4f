/*
 * Stand-in of the game's loading: the def database, filled with the game's own defs and from a
 * mod's Defs/*.xml, a mod's assemblies and Mod classes, its settings file, and the startup classes
 * and actions run once loading ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using RimWorld;

namespace Verse;

public static class DefDatabase<T> where T : Def
{
    public static List<T> AllDefsListForReading { get; } = new List<T>();

    public static void Add(T def)
    {
        AllDefsListForReading.RemoveAll(d => d.defName == def.defName);
        AllDefsListForReading.Add(def);
    }

    public static T GetNamed(string defName) => AllDefsListForReading.Find(d => d.defName == defName);
}

/// <summary>The def database for a def type known only at run time.</summary>
public static class DefDatabase
{
    public static void Add(Def def) => Call(def.GetType(), "Add", def);
    public static Def GetNamed(Type type, string defName) => (Def)Call(type, "GetNamed", defName);

    private static object Call(Type type, string method, object arg) => typeof(DefDatabase<>).MakeGenericType(type).GetMethod(method).Invoke(null, new[] { arg });
}

public static class GenTypes
{
    public static IEnumerable<Type> AllTypes => AppDomain.CurrentDomain.GetAssemblies()
        .Where(a => !a.IsDynamic && !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft")).SelectMany(a => a.GetTypes());

    public static Type GetTypeInAnyAssembly(string name) => AllTypes.FirstOrDefault(t => t.FullName == name || t.Name == name);

    public static object FromString(string text, Type type) => type == typeof(Type) ? GetTypeInAnyAssembly(text)
        : type == typeof(IntVec3) ? IntVec3.FromString(text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
}

/// <summary>Reads defs from XML: each element names a def class and each child a field; fields
/// this stand-in lacks are passed over.</summary>
public static class DirectXmlLoader
{
    public static void LoadDefs(string folder)
    {
        List<Action> crossRefs = new List<Action>();
        foreach (string file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories))
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                DefDatabase.Add((Def)Read(GenTypes.GetTypeInAnyAssembly(element.Name), element, crossRefs));
            }
        }

        crossRefs.ForEach(resolve => resolve());
    }

    private static object Read(Type type, XmlElement element, List<Action> crossRefs)
    {
        object obj = Activator.CreateInstance(type);
        foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
        {
            FieldInfo field = type.GetField(child.Name);
            Type ft = field?.FieldType;
            List<XmlElement> items = child.ChildNodes.OfType<XmlElement>().ToList();
            if (ft == null)
            {
                continue;
            }

            if (typeof(Def).IsAssignableFrom(ft))
            {
                crossRefs.Add(() => field.SetValue(obj, DefDatabase.GetNamed(ft, child.InnerText)));
            }
            else if (ft == typeof(Dictionary<string, float>))
            {
                field.SetValue(obj, items.ToDictionary(s => s.Name, s => float.Parse(s.InnerText, CultureInfo.InvariantCulture)));
            }
            else if (typeof(IList).IsAssignableFrom(ft))
            {
                IList list = (IList)Activator.CreateInstance(ft);
                items.ForEach(li => list.Add(Read(ft.GetGenericArguments()[0], li, crossRefs)));
                field.SetValue(obj, list);
            }
            else
            {
                field.SetValue(obj, ft.IsClass && ft != typeof(string) && ft != typeof(Type) ? Read(ft, child, crossRefs) : GenTypes.FromString(child.InnerText, ft));
            }
        }

        return obj;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class StaticConstructorOnStartup : Attribute
{
}

public static class LongEventHandler
{
    private static readonly List<Action> toExecuteWhenFinished = new List<Action>();

    public static void ExecuteWhenFinished(Action action) => toExecuteWhenFinished.Add(action);

    internal static void RunWhenFinished()
    {
        toExecuteWhenFinished.ForEach(action => action());
        toExecuteWhenFinished.Clear();
    }
}

public static class LoadedModManager
{
    private const float CorpseNutritionPerBodySize = 4f;

    /// <summary>Loads one mod: its assemblies, the game's defs and its own with a corpse def for
    /// each race, [DefOf] binding, its Mod classes, then the startup classes and deferred actions.</summary>
    public static List<Mod> LoadMod(string rootDir)
    {
        List<Assembly> assemblies = Directory.GetFiles(Path.Combine(rootDir, "Assemblies"), "*.dll")
            .Select(dll => Assembly.Load(AssemblyName.GetAssemblyName(dll))).ToList();
        CoreDefs.Make().ToList().ForEach(DefDatabase.Add);
        DirectXmlLoader.LoadDefs(Path.Combine(rootDir, "Defs"));
        foreach (ThingDef def in DefDatabase<ThingDef>.AllDefsListForReading.FindAll(d => d.race != null))
        {
            def.race.corpseDef = new ThingDef { defName = "Corpse_" + def.defName, thingClass = typeof(Corpse), comps = { new CompProperties_Rottable() },
                statBases = { ["Nutrition"] = def.race.baseBodySize * CorpseNutritionPerBodySize }, ingestible = new IngestibleProperties() };
            DefDatabase.Add(def.race.corpseDef);
        }

        List<ThingDef> ingestibles = DefDatabase<ThingDef>.AllDefsListForReading.FindAll(d => d.ingestible != null);
        DefDatabase<RecipeDef>.AllDefsListForReading.ForEach(r => ingestibles.ForEach(d => r.defaultIngredientFilter.SetAllow(d, true)));
        DefOfHelper.RebindAllDefOfs();
        List<Mod> mods = assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Mod)))
            .Select(t => (Mod)Activator.CreateInstance(t, new ModContentPack(rootDir))).ToList();
        foreach (Type type in GenTypes.AllTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        LongEventHandler.RunWhenFinished();
        return mods;
    }

    public static T ReadModSettings<T>(string path) where T : ModSettings, new()
    {
        T settings = null;
        if (File.Exists(path))
        {
            Scribe.InitLoading(path);
            Scribe_Deep.Look(ref settings, "ModSettings");
            Scribe.FinalizeLoading();
        }

        return settings ?? new T();
    }
}

public class ModContentPack
{
    public readonly string RootDir;

    public ModContentPack(string rootDir) => RootDir = rootDir;
}

public abstract class ModSettings : IExposable
{
    public virtual void ExposeData() { }
}

public abstract class Mod
{
    /// <summary>Where settings files are kept.</summary>
    public static string ConfigFolderPath = Path.Combine(AppContext.BaseDirectory, "Config");
    private ModSettings modSettings;

    protected Mod(ModContentPack content) => Content = content;

    public ModContentPack Content { get; }
    public string SettingsPath => Path.Combine(ConfigFolderPath, $"Mod_{new DirectoryInfo(Content.RootDir).Name}_{GetType().Name}.xml");

    public T GetSettings<T>() where T : ModSettings, new() => (T)(modSettings ??= LoadedModManager.ReadModSettings<T>(SettingsPath));

    /// <summary>Saves the settings, as the game does when the settings window closes.</summary>
    public void WriteSettings()
    {
        Scribe.InitSaving(SettingsPath, "SettingsBlock");
        Scribe_Deep.Look(ref modSettings, "ModSettings");
        Scribe.FinalizeSaving();
    }

    public virtual void DoSettingsWindowContents(UnityEngine.Rect inRect) { }
    public virtual string SettingsCategory() => "";
}
