/* Stand-in of the game's loading: def database and XML defs, DefOfs, mods, settings files, startup. */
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
    public static List<T> AllDefsListForReading => DefDatabase.AllDefs.OfType<T>().ToList();
}

public static class DefDatabase
{
    internal static readonly List<Def> AllDefs = new List<Def>();

    public static void Add(Def def) => AllDefs.Add(def);
    /// <summary>
    /// A missing def gives null here without the error the game's DefDatabase logs.
    /// </summary>
    public static Def GetNamed(Type type, string defName) => AllDefs.Find(d => type.IsInstanceOfType(d) && d.defName == defName);
}

public static class GenTypes
{
    public static IEnumerable<Type> AllTypes => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes());

    public static Type GetTypeInAnyAssembly(string name) => AllTypes.FirstOrDefault(t => t.FullName == name || t.Name == name);

    public static object FromString(string text, Type type) => type == typeof(Type) ? GetTypeInAnyAssembly(text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
}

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
                // An XML element that matches no field of the def type is skipped silently; the
                // game's loader reports an error for it.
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

    internal static void RunWhenFinished() => toExecuteWhenFinished.ForEach(action => action());
}

public static class LoadedModManager
{
    private const float CorpseNutritionPerBodySize = 4f;

    public static List<Mod> LoadMod(string rootDir)
    {
        List<Assembly> assemblies = Directory.GetFiles(Path.Combine(rootDir, "Assemblies"), "*.dll")
            .Select(dll => Assembly.Load(AssemblyName.GetAssemblyName(dll))).ToList();
        CoreDefs.Make().ToList().ForEach(DefDatabase.Add);
        DirectXmlLoader.LoadDefs(Path.Combine(rootDir, "Defs"));
        foreach (ThingDef def in DefDatabase<ThingDef>.AllDefsListForReading.FindAll(d => d.race != null))
        {
            // Each race gets a corpse def built here, whose nutrition is its body size times 4.
            def.race.corpseDef = new ThingDef { defName = "Corpse_" + def.defName, thingClass = typeof(Corpse), comps = { new CompProperties_Rottable() },
                statBases = { ["Nutrition"] = def.race.baseBodySize * CorpseNutritionPerBodySize }, ingestible = new IngestibleProperties() };
            DefDatabase.Add(def.race.corpseDef);
        }

        List<ThingDef> ingestibles = DefDatabase<ThingDef>.AllDefsListForReading.FindAll(d => d.ingestible != null);
        // Every recipe's default ingredient filter is opened to every ingestible def. The game's
        // recipes take their filters from their XML instead.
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
    public static string ConfigFolderPath = Path.Combine(AppContext.BaseDirectory, "Config");
    private ModSettings modSettings;

    protected Mod(ModContentPack content) => Content = content;

    public ModContentPack Content { get; }
    public string SettingsPath => Path.Combine(ConfigFolderPath, $"Mod_{new DirectoryInfo(Content.RootDir).Name}_{GetType().Name}.xml");

    public T GetSettings<T>() where T : ModSettings, new() => (T)(modSettings ??= LoadedModManager.ReadModSettings<T>(SettingsPath));

    public virtual void DoSettingsWindowContents(UnityEngine.Rect inRect) { }
    public virtual string SettingsCategory() => "";
}
