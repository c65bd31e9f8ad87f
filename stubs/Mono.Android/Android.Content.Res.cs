// Stand-in for Mono.Android's Android.Content.Res: resources looked up in the app's generated Resource class and its res files beside the binaries, and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android
{
    public sealed class Resource { }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2, Square = 3 }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
        public int ScreenHeightDp { get; set; }
        public int ScreenWidthDp { get; set; }
        public Orientation Orientation { get; set; }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();
        Resources() { }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public virtual DisplayMetrics DisplayMetrics => DeviceState.Metrics;
        public virtual Configuration Configuration => DeviceState.Configuration;

        /// <summary>
        /// defPackage is ignored and only the one Resource class is searched; a name that is not
        /// found gives 0, as on Android.
        /// </summary>
        public virtual int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.Find(defType, name);

        public virtual Graphics.Color GetColor(int id)
        {
            var value = ResourceTable.Value("color", ResourceTable.Name(id, "color"));
            var hex = value.TrimStart('#');
            if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            // Only a hex literal parses here, so a value that refers to another color, such as
            // @color/x, throws FormatException instead of being resolved as Android does.
            var argb = Convert.ToUInt32(hex, 16);
            return new Graphics.Color((int)(hex.Length == 6 ? argb | 0xFF000000 : argb));
        }

        public virtual Drawable GetDrawable(int id) => new ResourceDrawable(ResourceTable.Name(id, "drawable", "color", "mipmap"));
    }

    /// <summary>The app's generated Resource class (found among the loaded assemblies) and the res folder copied beside the binaries.</summary>
    internal static class ResourceTable
    {
        static Type _class;
        static Dictionary<int, (string Type, string Name)> _names;

        internal static Type ResourceClass
        {
            get
            {
                if (_class != null) return _class;
                var candidates = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(ResourceTable).Assembly && !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetExportedTypes(); } catch { return new Type[0]; } })
                    .Where(t => t.Name == "Resource" && t.GetNestedTypes().Length > 0).ToList();
                return _class = candidates.FirstOrDefault(t => t.Assembly.GetExportedTypes().Any(x => x.IsDefined(typeof(ActivityAttribute), false))) ?? candidates.FirstOrDefault();
            }
        }

        static string NestedName(string type) =>
            type == "dimen" ? "Dimension" : type == "attr" ? "Attribute" : type == "anim" ? "Animation" : type == "bool" ? "Boolean"
            : char.ToUpperInvariant(type[0]) + type.Substring(1);

        static IEnumerable<(string Type, string Name, int Id)> All() =>
            (ResourceClass?.GetNestedTypes() ?? new Type[0]).SelectMany(n => n.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int))
                .Select(f => (n.Name == "Dimension" ? "dimen" : n.Name == "Attribute" ? "attr" : n.Name == "Animation" ? "anim" : n.Name == "Boolean" ? "bool" : n.Name.ToLowerInvariant(),
                              f.Name, (int)f.GetValue(null))));

        internal static int Find(string type, string name)
        {
            var field = ResourceClass?.GetNestedType(NestedName(type))?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field?.FieldType == typeof(int) ? (int)field.GetValue(null) : 0;
        }

        internal static (string Type, string Name)? NameOf(int id)
        {
            if (_names == null)
            {
                var names = new Dictionary<int, (string, string)>();
                foreach (var r in All()) names[r.Id] = (r.Type, r.Name);
                if (ResourceClass != null) _names = names; else return null;
            }
            return _names.TryGetValue(id, out var n) ? n : ((string, string)?)null;
        }

        /// <summary>The resource's name, when the id is one of the given types; else the device's NotFoundException.</summary>
        internal static string Name(int id, params string[] types)
        {
            var n = NameOf(id);
            if (n == null || !types.Contains(n.Value.Type))
                throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            return n.Value.Name;
        }

        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>res/FOLDER/NAME.xml, or the file an alias in res/values names (&lt;item type="layout" name="a"&gt;@layout/b&lt;/item&gt;).</summary>
        internal static XElement LoadXml(string folder, string name)
        {
            var path = Path.Combine(Folder, folder, name + ".xml");
            return File.Exists(path) ? XDocument.Load(path).Root : LoadXml(folder, Value(folder, name).Split('/').Last());
        }

        /// <summary>A value from res/values/*.xml, e.g. &lt;color name="x"&gt;#ff0000&lt;/color&gt; or &lt;item type="color" name="x"&gt;.</summary>
        internal static string Value(string type, string name)
        {
            var dir = Path.Combine(Folder, "values");
            var element = (Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : new string[0])
                .SelectMany(f => XDocument.Load(f).Root.Elements()).FirstOrDefault(e => (string)e.Attribute("name") == name
                    && (e.Name.LocalName == type || e.Name.LocalName == "item" && (string)e.Attribute("type") == type));
            if (element == null) throw new Resources.NotFoundException(type + "/" + name);
            return element.Value.Trim();
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path) { FileDescriptor = new Java.IO.FileDescriptor(path); Length = new FileInfo(path).Length; }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        /// <summary>
        /// StartOffset is fixed at 0 and Length is the whole file's size because the asset is a
        /// loose file, whereas on Android the descriptor may point into the package at some offset.
        /// </summary>
        public long StartOffset => 0;
        public long Length { get; }
        /// <summary>
        /// Does nothing in this stub, while Android closes the underlying descriptor.
        /// </summary>
        public void Close() { }
    }

    /// <summary>The app's Assets folder copied beside the binaries.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        AssetManager() { }

        static string PathOf(string name) => Path.Combine(AppContext.BaseDirectory, "Assets", name);

        public Stream Open(string fileName) => File.OpenRead(PathOf(fileName));
        public AssetFileDescriptor OpenFd(string fileName) => new AssetFileDescriptor(PathOf(fileName));
        public string[] List(string path) =>
            Directory.Exists(PathOf(path)) ? Directory.GetFileSystemEntries(PathOf(path)).Select(Path.GetFileName).ToArray() : new string[0];
    }
}
