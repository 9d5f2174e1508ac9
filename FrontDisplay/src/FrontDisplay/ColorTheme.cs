using System;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Xml;

namespace FrontDisplay
{
    /// <summary>
    /// A display color scheme kept one per XML file named after Name; Name itself is not written
    /// into the XML.
    /// </summary>
    [Serializable]
    public class ColorTheme
    {
        public string Name { get; set; }

        /// <summary>
        /// Color of foreground (text color).
        /// </summary>
        public Color TextForeground { get; set; }

        /// <summary>
        /// Color of foreground second color (text shadow color).
        /// </summary>
        public Color TextShadow { get; set; }

        /// <summary>
        /// Color of background medium stop.
        /// </summary>
        public Color Background { get; set; }

        /// <summary>
        /// Color of background top stop.
        /// </summary>
        public Color BackgroundTop { get; set; }

        /// <summary>
        /// Color of background bottom stop.
        /// </summary>
        public Color BackgroundBottom { get; set; }

        /// <summary>
        /// Create default color theme.
        /// </summary>
        public ColorTheme()
        {
            TextForeground = Colors.White;
            TextShadow = Colors.Gray;
            BackgroundTop = Colors.Black;
            Background = Colors.DarkRed;
            BackgroundBottom = Colors.Black;
        }

        /// <summary>
        /// Serialize color theme into XML string.
        /// </summary>
        /// <returns>Color theme as XML string.</returns>
        public string ToXmlString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<ColorTheme ");
            // Color formats as #AARRGGBB (Colors.White gives #FFFFFFFF), which ColorConverter
            // parses back when loading.
            sb.AppendFormat("TextForeground='{0}' ", TextForeground);
            sb.AppendFormat("TextShadow='{0}' ", TextShadow);
            sb.AppendFormat("BackgroundTop='{0}' ", BackgroundTop);
            sb.AppendFormat("Background='{0}' ", Background);
            sb.AppendFormat("BackgroundBottom='{0}' ", BackgroundBottom);
            sb.AppendLine("/>");

            return sb.ToString();
        }

        /// <summary>
        /// Deserialize color theme from XML string.
        /// </summary>
        /// <param name="data">XML string.</param>
        public static ColorTheme CreateFromXmlString(string data)
        {
            ColorTheme theme = new ColorTheme();
            theme.InitFromXmlString(data);
            return theme;
        }

        private void InitFromXmlString(string data)
        {
            XmlDocument doc = new XmlDocument();
            // No resolver, so references to outside resources in the XML are not fetched while
            // loading.
            doc.XmlResolver = null;
            doc.LoadXml(data);

            if (doc.DocumentElement == null) return;

            // GetAttribute gives an empty string for a missing attribute, which ColorConverter
            // cannot turn into a color, so every attribute must be present. A failure here leaves
            // earlier colors already replaced.
            TextForeground = (Color)ColorConverter.ConvertFromString(doc.DocumentElement.GetAttribute("TextForeground"));
            TextShadow = (Color)ColorConverter.ConvertFromString(doc.DocumentElement.GetAttribute("TextShadow"));
            BackgroundTop = (Color)ColorConverter.ConvertFromString(doc.DocumentElement.GetAttribute("BackgroundTop"));
            Background = (Color)ColorConverter.ConvertFromString(doc.DocumentElement.GetAttribute("Background"));
            BackgroundBottom = (Color)ColorConverter.ConvertFromString(doc.DocumentElement.GetAttribute("BackgroundBottom"));
        }

        /// <summary>
        /// Theme file name.
        /// </summary>
        protected string FileName
        {
            get
            {
                // The directory is joined by plain concatenation and must end with a separator;
                // Name "Night" gives ThemesDir + "Night.xml".
                return ThemeManager.ThemesDir + Name + ".xml";
            }
        }

        /// <summary>
        /// Save color theme as <see cref="FileName"/>.
        /// </summary>
        public void SaveToFile()
        {
            // An existing file of the same name is overwritten.
            using (StreamWriter sw = new StreamWriter(FileName))
            {
                sw.Write(ToXmlString());
            }
        }

        /// <summary>
        /// Create color theme from file with given theme name.
        /// </summary>
        /// <param name="themeName">Theme name.</param>
        /// <returns>New instance of <see cref="ColorTheme"/>.</returns>
        public static ColorTheme ReadFromFile(string themeName)
        {
            // Name must be set before FileName is read, because the path is built from it.
            ColorTheme theme = new ColorTheme { Name = themeName, TextForeground = Colors.White };

            //  if not exist file with theme, then return from function with default theme.
            if (!File.Exists(theme.FileName))
                return theme;

            using (StreamReader sr = new StreamReader(theme.FileName))
            {
                theme.InitFromXmlString(sr.ReadToEnd());
            }

            return theme;
        }

        /// <summary>
        /// Return theme name.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
