// Stand-in for Unity's assets: Texture2D, Sprite, TextAsset and zip-backed AssetBundle.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Reads the size from PNG bytes (IHDR); pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage decodes PNG or JPG pixels and resizes the texture; this stub only
            // reads the size from a PNG header, and JPG data gives false.
            if (data == null || data.Length < 24 || data[0] != 0x89 || Encoding.ASCII.GetString(data, 1, 3) != "PNG"
                || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
                return false;
            return SetSize(BigEndian(data, 16), BigEndian(data, 20));
        }

        static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];

        bool SetSize(int w, int h)
        {
            if (w <= 0 || h <= 0) return false;
            width = w;
            height = h;
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
        {
            // Pivot and pixelsPerUnit are ignored here, while Unity's Sprite.Create applies both.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes);

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        // Each file entry of the zip is one asset; null when the bytes are not a zip.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            // Unity's LoadFromMemory reads serialized bundle data; this stub reads a zip instead
            // and gives null only for bytes that are no zip archive.
            var bundle = new AssetBundle();
            try
            {
                using var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read);
                foreach (var entry in zip.Entries)
                {
                    if (entry.FullName.EndsWith("/")) continue;
                    using var stream = entry.Open();
                    var copy = new MemoryStream();
                    stream.CopyTo(copy);
                    bundle.entries[entry.FullName.ToLowerInvariant()] = copy.ToArray();
                }
            }
            catch (InvalidDataException) { return null; }
            return bundle;
        }

        public string[] GetAllAssetNames() => new List<string>(entries.Keys).ToArray();

        // Found by full entry name or by file name, with or without extension, ignoring case.
        public Object LoadAsset(string name)
        {
            string key = Find(name?.ToLowerInvariant());
            if (key == null) return null;
            if (loaded.TryGetValue(key, out Object asset)) return asset;
            byte[] data = entries[key];
            string extension = Path.GetExtension(key);
            if (extension == ".png")
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(data);
                asset = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            else asset = new TextAsset(data);
            asset.name = Path.GetFileNameWithoutExtension(key);
            return loaded[key] = asset;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name) as T;

        string Find(string name)
        {
            if (name == null) return null;
            if (entries.ContainsKey(name)) return name;
            foreach (string key in entries.Keys)
                if (Path.GetFileName(key) == name || Path.GetFileNameWithoutExtension(key) == name) return key;
            return null;
        }
    }
}
