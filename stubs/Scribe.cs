/* Stand-in of the game's save system: XML saving and three-pass loading, as the game does. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Verse;

public enum LoadSaveMode { Inactive, Saving, LoadingVars, ResolvingCrossRefs, PostLoadInit }

public enum LookMode { Deep }

public interface IExposable
{
    void ExposeData();
}

public interface ILoadReferenceable
{
    string GetUniqueLoadID();
}

public static class Scribe
{
    public static LoadSaveMode mode;
    private static XmlDocument doc;
    private static string path;
    private static readonly List<(IExposable obj, XmlElement node)> loaded = new List<(IExposable, XmlElement)>();
    private static readonly Dictionary<string, ILoadReferenceable> referenceables = new Dictionary<string, ILoadReferenceable>();

    internal static XmlElement Node { get; private set; }

    public static void InitSaving(string filePath, string documentElementName)
    {
        doc = new XmlDocument();
        Node = (XmlElement)doc.AppendChild(doc.CreateElement(documentElementName));
        (path, mode) = (filePath, LoadSaveMode.Saving);
    }

    public static void FinalizeSaving()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        doc.Save(path);
        mode = LoadSaveMode.Inactive;
    }

    public static void InitLoading(string filePath)
    {
        doc = new XmlDocument();
        doc.Load(filePath);
        Node = doc.DocumentElement;
        loaded.Clear();
        referenceables.Clear();
        mode = LoadSaveMode.LoadingVars;
    }

    public static void FinalizeLoading()
    {
        foreach (LoadSaveMode pass in new[] { LoadSaveMode.ResolvingCrossRefs, LoadSaveMode.PostLoadInit })
        {
            mode = pass;
            loaded.ForEach(entry => Under(entry.node, entry.obj.ExposeData));
        }

        mode = LoadSaveMode.Inactive;
    }

    internal static XmlElement Add(string label, XmlElement parent = null) => (XmlElement)(parent ?? Node).AppendChild(doc.CreateElement(label));

    internal static void SaveDeep(object value, XmlElement element)
    {
        element.SetAttribute(value == null ? "IsNull" : "Class", value?.GetType().FullName ?? "True");
        if (value != null) Under(element, ((IExposable)value).ExposeData);
    }

    internal static T LoadDeep<T>(XmlElement element)
    {
        if (element == null || element.HasAttribute("IsNull")) return default;
        IExposable obj = (IExposable)Activator.CreateInstance(GenTypes.GetTypeInAnyAssembly(element.GetAttribute("Class")));
        Under(element, obj.ExposeData);
        loaded.Add((obj, element));
        if (obj is ILoadReferenceable referenceable) referenceables[referenceable.GetUniqueLoadID()] = referenceable;
        return (T)obj;
    }

    internal static object Referenced(string id) => referenceables.TryGetValue(id, out ILoadReferenceable r) ? r : null;

    private static void Under(XmlElement element, Action expose)
    {
        XmlElement parent = Node;
        Node = element;
        expose();
        Node = parent;
    }
}

public static class Scribe_Values
{
    public static void Look<T>(ref T value, string label, T defaultValue = default)
    {
        // Writes any non-null value, even when it equals defaultValue. The game's Scribe_Values
        // skips writing a value equal to its default.
        if (Scribe.mode == LoadSaveMode.Saving && value != null) Scribe.Add(label).InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
        if (Scribe.mode == LoadSaveMode.LoadingVars) value = Scribe.Node[label] == null ? defaultValue : (T)GenTypes.FromString(Scribe.Node[label].InnerText, typeof(T));
    }
}

public static class Scribe_Deep
{
    public static void Look<T>(ref T target, string label)
    {
        if (Scribe.mode == LoadSaveMode.Saving) Scribe.SaveDeep(target, Scribe.Add(label));
        if (Scribe.mode == LoadSaveMode.LoadingVars) target = Scribe.LoadDeep<T>(Scribe.Node[label]);
    }
}

public static class Scribe_Collections
{
    public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
    {
        if (Scribe.mode == LoadSaveMode.Saving)
        {
            XmlElement element = Scribe.Add(label);
            if (list == null) element.SetAttribute("IsNull", "True");
            list?.ForEach(item => Scribe.SaveDeep(item, Scribe.Add("li", element)));
        }

        XmlElement node = Scribe.Node[label];
        if (Scribe.mode == LoadSaveMode.LoadingVars) list = node == null || node.HasAttribute("IsNull") ? null : node.ChildNodes.OfType<XmlElement>().Select(Scribe.LoadDeep<T>).ToList();
    }
}

public static class Scribe_References
{
    public static void Look<T>(ref T refee, string label) where T : ILoadReferenceable
    {
        if (Scribe.mode == LoadSaveMode.Saving && refee != null) Scribe.Add(label).InnerText = refee.GetUniqueLoadID();
        // References resolve only to objects loaded deep from the same file; any other id gives
        // null.
        if (Scribe.mode == LoadSaveMode.ResolvingCrossRefs) refee = (T)Scribe.Referenced(Scribe.Node[label]?.InnerText ?? "");
    }
}
