/*
 * Holds the two shortcut strings and keeps them as XML in Shortcuts.bsr under Program.TempPath.
 * The static constructor runs before first use: it loads the file if it exists and falls back to
 * defaults when the file is absent or when reading or deserializing throws. StartBlurShortcut and
 * ClearAllShortcut read through the shared Instance. Load replaces Instance, and Save writes the
 * XML of whichever object it is called on.
 */
using System.IO;
using System.Xml.Serialization;

namespace BlurScreen
{
    [XmlRoot(ElementName = "BlurScreenShortcuts")]
    public class ShortcutToolTips
    {
        public static readonly string ShortCutConfigFile;
        public string StartBlur_Shortcut;
        public string ClearAll_Shortcut;

        public static void Load()
        {
            var content = string.Empty;
            using (TextReader tr = File.OpenText(ShortCutConfigFile))
            {
                // Reading stops when Peek returns -1 at end of input, and line breaks are dropped
                // from the joined text.
                while (tr.Peek() > 0)
                    content += tr.ReadLine();
            }
            // An empty file gives defaults instead of a deserialization error.
            if (!string.IsNullOrEmpty(content))
            {
                var serializer = new XmlSerializer(typeof(ShortcutToolTips));
                using (TextReader tReader = new StringReader(content))
                {
                    Instance = (ShortcutToolTips)serializer.Deserialize(tReader);
                }
            }
            else
                Instance = new ShortcutToolTips();
        }

        public static string StartBlurShortcut
        {
            get { return Instance.StartBlur_Shortcut; }
        }

        public static string ClearAllShortcut
        {
            get { return Instance.ClearAll_Shortcut; }
        }

        public static ShortcutToolTips Instance { get; private set; }

        public ShortcutToolTips()
        {
            // XmlSerializer calls this constructor before filling fields, so any element missing
            // from the file keeps its default.
            SetDefault();
        }

        static ShortcutToolTips()
        {
            ShortCutConfigFile = Program.TempPath + "Shortcuts.bsr";
            try
            {
                if (File.Exists(ShortCutConfigFile))
                    Load();
                else
                    Instance = new ShortcutToolTips();
            }
            catch 
            {
                Instance = new ShortcutToolTips();
            }
        }

        public void SetDefault()
        {
            StartBlur_Shortcut = "Control + B";
            ClearAll_Shortcut  = "Control + K";
        }

        public void Save()
        {
            var serializer = new XmlSerializer(GetType());
            using (TextWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                var serializedSetting = writer.ToString();
                // Deletes the old file, then writes the whole XML again.
                if (File.Exists(ShortCutConfigFile))
                    File.Delete(ShortCutConfigFile);
                File.WriteAllText(ShortCutConfigFile, serializedSetting);
            }
        }
    }
}
