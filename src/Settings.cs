using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace EbnfVisualizer {

	/// <summary>
	/// Represents various visual settings.
	/// </summary>
	public class Settings : ICloneable {

		// These values will be used unless a settings file is found.		
		private static readonly int defaultComponentArcSize = 16;
		private static readonly int defaultComponentGapHeight = 10;
		private static readonly int defaultComponentGapWidth = 32;
		private static readonly int defaultSymbolGapHeight = 0;
		private static readonly int defaultArrowSize = 3;
		private static readonly int defaultLineThickness = 1;		
		private static readonly Color defaultForeColor = Color.Black;

		private static Settings defaultSettings;
		private static string   settingsFileName;

		/// <summary>
		/// Constructs a new object which uses the arbitrary default settings.
		/// </summary>
		public Settings() { }

		/// <summary>
		/// Constructs a new object which uses the supplied <paramref name="settings"/>.
		/// </summary>
		/// <param name="settings">The value for all visual settings.</param>
		public Settings(Settings settings) {
			// Font and pen are cloned so the copy can be changed or disposed without touching the
			// source object. The other members are value types and are copied directly.
			this.foreColor               = settings.ForeColor;
			this.font                    = (Font) settings.Font.Clone();
			this.linePen                 = (Pen)  settings.LinePen.Clone();
			this.componentArcSize        = settings.componentArcSize;
			this.componentGapHeight      = settings.componentGapHeight;
			this.componentGapWidth       = settings.componentGapWidth;
			this.symbolGapHeight         = settings.symbolGapHeight;
			// Recomputed from the source rather than copied, so it always matches the cloned font
			// and gap. With a 19-pixel font and a gap of 0 it is 19.
			this.adjustedFontHeight      = settings.font.Height + settings.symbolGapHeight;
			this.arrowSize               = settings.arrowSize;
			this.optimization            = settings.optimization;
			this.showBorders             = settings.showBorders;
			this.drawTitle               = settings.drawTitle;
		}

		/// <summary>
		/// Gets or sets the font.
		/// </summary>
		public Font Font {
			get  { return this.font; }
			set  {
				this.font = value;
				// Uses the current SymbolGapHeight. Set SymbolGapHeight before Font, because
				// changing the gap alone does not update this value.
				this.adjustedFontHeight = font.Height + SymbolGapHeight;
			}
		}
		private Font font;

		/// <summary>
		/// Gets a value used to modify the text height so that the full height of the
		/// gap across small symbols is correctly distributed above and below them.
		/// </summary>
		/// <remarks>This value is calculated every time <see cref="Font"/> is set.</remarks>
		public int AdjustedFontHeight {
			// Read-only. It changes only when Font is set, a copy is made, or the defaults are
			// built.
			get  { return adjustedFontHeight; }
		}
		private int adjustedFontHeight;

		/// <summary>
		/// Gets or sets the height between small symbols.
		/// </summary>
		public int SymbolGapHeight {
			get  { return symbolGapHeight; }
			set  { symbolGapHeight = value; }
		}
		private int symbolGapHeight;

		/// <summary>
		/// Gets or sets the color of the text.
		/// </summary>
		public Color ForeColor {
			get  { return foreColor; }
			set  { foreColor = value; }
		}
		private Color foreColor;

		/// <summary>
		/// Gets or sets the pen used to draw lines.
		/// </summary>
		public Pen LinePen {
			get  { return linePen; }
			set  { linePen = value; }
		}
		private Pen linePen;

		/// <summary>
		/// Gets the arc size used for rounded corners.
		/// </summary>
		public int ComponentArcSize {
			// Read-only here. It is derived in the ComponentGapHeight setter and is also written
			// directly when a settings file is loaded.
			get  { return componentArcSize; }
		}
		private int componentArcSize;

		/// <summary>
		/// Gets or sets the height between vertical components. The arc size is
		/// also set at the same time, and may be smaller than its default value if
		/// <paramref name="value"/> is sufficiently small.
		/// </summary>
		public int ComponentGapHeight {
			get  { return componentGapHeight; }
			set {
				// The arc shrinks when half the gap plus half the adjusted font height falls below
				// the default of 16. For example, a gap of 10 and a height of 19 give 5 + 9 = 14,
				// so the arc becomes (10 + 19) / 2 = 14, which is already even. A gap of 10 and a
				// height of 21 give 15, so the arc is 15, which is then lowered to 14.
				this.componentGapHeight = value;
				// Arc size should not be greater than the 'radius' of the double line
				if (componentGapHeight / 2 + AdjustedFontHeight / 2 < defaultComponentArcSize)
					this.componentArcSize = (componentGapHeight + AdjustedFontHeight) / 2;
				else
					this.componentArcSize = defaultComponentArcSize;

				// Arc size should be even or corner connectors don't quite match
				if (componentArcSize % 2 != 0)
					componentArcSize--;
			}
		}
		private int componentGapHeight;

		/// <summary>
		/// Gets or sets the width between large symbols.
		/// </summary>
		public int ComponentGapWidth {
			get  { return componentGapWidth; }
			set  { componentGapWidth = value; }
		}
		private int componentGapWidth;

		/// <summary>
		/// Gets or sets the flag representing whether optimized display should be used.
		/// </summary>
		public bool Optimization {
			get  { return optimization; }
			set  { optimization = value; }
		}
		private bool optimization;

		/// <summary>
		/// Gets or sets the flag representing whether component borders should be drawn.
		/// </summary>
		public bool ShowBorders {
			get  { return showBorders; }
			set  { showBorders = value; }
		}
		private bool showBorders;

		/// <summary>
		/// Gets or sets the height and width of the arrowhead on the end of the diagram.
		/// </summary>
		public int ArrowSize {
			get  { return arrowSize; }
			set  { arrowSize = value; }
		}
		private int arrowSize;

		/// <summary>
		/// Gets the thickness of the diagram lines.
		/// </summary>
		public int LineThickness {
			// The pen width is a float, so the cast truncates any fractional part.
			get  { return (int) linePen.Width; }
		}

		/// <summary>
		/// Gets or sets the flag representing whether the grammar title should be drawn.
		/// </summary>
		public bool DrawTitle {
			get  { return drawTitle; }
			set  { drawTitle = value; }
		}
		private bool drawTitle;

		/// <summary>
		/// Writes <paramref name="settings"/> to the XML-formatted file
		/// <paramref name="settingsFile"/>
		/// </summary>
		/// <param name="settings">The settings to write.</param>
		/// <param name="settingsFile">File to write settings to.</param>
		public static void WriteSettings(Settings settings, string settingsFile) {
			// Get XML output settings
			XmlWriterSettings xmlSettings = new XmlWriterSettings();
			xmlSettings.Encoding = Encoding.UTF8;
			xmlSettings.Indent = true;

			// Create the writer
			using (XmlWriter writer = XmlWriter.Create(settingsFile, xmlSettings)) {
				writer.WriteStartDocument();
				writer.WriteStartElement("Settings");

				// The element names must match the names interned in ReadSettings. Otherwise the
				// values are skipped when the file is read back.
				writer.WriteElementString("ComponentGapHeight", settings.componentGapHeight.ToString());
				writer.WriteElementString("ComponentArcSize", settings.componentArcSize.ToString());
				writer.WriteElementString("ComponentGapWidth", settings.componentGapWidth.ToString());
				writer.WriteElementString("SymbolGapHeight", settings.symbolGapHeight.ToString());
				writer.WriteElementString("ArrowSize", settings.arrowSize.ToString());
				writer.WriteElementString("Optimization", XmlConvert.ToString(settings.optimization));
				writer.WriteElementString("ShowBorders", XmlConvert.ToString(settings.showBorders));
				// Only the whole-number part of the font size is stored, because ReadSettings
				// reads it back as an int.
				writer.WriteElementString("FontSize", ((int) settings.Font.Size).ToString());
				writer.WriteElementString("FontFamilyName", settings.Font.FontFamily.Name);
				// Colour is stored as a signed ARGB integer, so it round-trips through
				// Color.FromArgb.
				writer.WriteElementString("ForeColor", settings.foreColor.ToArgb().ToString());
				writer.WriteElementString("LinePenWidth", settings.linePen.Width.ToString());
				writer.WriteElementString("DrawTitle", XmlConvert.ToString(settings.drawTitle));

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		/// <summary>
		/// Reads settings from the XML-formatted file <paramref name="settingsFile"/>.
		/// </summary>
		/// <param name="settingsFile">File to read settings from.</param>
		/// <returns>A <see cref="Settings"/> object, holding the default settings if
		/// the settings file cannot be parsed</returns>
		public static Settings ReadSettings(string settingsFile) {
			// First, take the default settings. If the settings file fails to load,
			// we can just return these.
			Settings settings = new Settings(DefaultSettings);

			XmlReaderSettings xmlSettings = new XmlReaderSettings();
			xmlSettings.ValidationType = ValidationType.None;
			// Names are interned in this table so the comparisons below can use reference equality
			// instead of string comparison.
			NameTable names = new NameTable();
			xmlSettings.NameTable = names;

			string fontFamilyName = null;
			float fontSize = 0;

			// Intern element and attribute names
			names.Add("Settings");
			object s_componentGapHeight = names.Add("ComponentGapHeight");
			object s_componentArcSize = names.Add("ComponentArcSize");
			object s_componentGapWidth = names.Add("ComponentGapWidth");
			object s_symbolGapHeight = names.Add("SymbolGapHeight");
			object s_arrowSize = names.Add("ArrowSize");
			object s_optimization = names.Add("Optimization");
			object s_showBorders = names.Add("ShowBorders");
			object s_fontSize = names.Add("FontSize");
			object s_fontFamilyName = names.Add("FontFamilyName");
			object s_foreColor = names.Add("ForeColor");
			object s_linePenWidth = names.Add("LinePenWidth");
			object s_drawTitle = names.Add("DrawTitle");

			try {
				// Create the reader
				using (XmlReader reader = XmlReader.Create(settingsFile, xmlSettings)) {
					// Read nodes
					while (reader.Read()) {
						if (reader.NodeType == XmlNodeType.Element) {
							// LocalName comes from the same NameTable, so == on object compares
							// references. The element names must be exactly those added above.
							object nodeName = reader.LocalName;

							// Elements that match no interned name, including the root, are
							// ignored. Missing elements leave their values unchanged.
							if (nodeName == s_componentGapHeight)
								settings.componentGapHeight = reader.ReadElementContentAsInt();
							else if (nodeName == s_componentArcSize)
								settings.componentArcSize = reader.ReadElementContentAsInt();
							else if (nodeName == s_componentGapWidth)
								settings.componentGapWidth = reader.ReadElementContentAsInt();
							else if (nodeName == s_symbolGapHeight)
								settings.symbolGapHeight = reader.ReadElementContentAsInt();
							else if (nodeName == s_arrowSize)
								settings.arrowSize = reader.ReadElementContentAsInt();
							else if (nodeName == s_optimization)
								settings.optimization = reader.ReadElementContentAsBoolean();
							else if (nodeName == s_showBorders)
								settings.showBorders = reader.ReadElementContentAsBoolean();
							else if (nodeName == s_fontSize)
								fontSize = reader.ReadElementContentAsInt();
							else if (nodeName == s_fontFamilyName)
								fontFamilyName = reader.ReadElementContentAsString();
							else if (nodeName == s_foreColor)
								settings.foreColor = Color.FromArgb(reader.ReadElementContentAsInt());
							else if (nodeName == s_linePenWidth)
								settings.linePen = new Pen(settings.foreColor, reader.ReadElementContentAsFloat());
							else if (nodeName == s_drawTitle)
								settings.drawTitle = reader.ReadElementContentAsBoolean();
						}
					}
				}

				// Create font from family name and font size
				if (fontFamilyName != null && fontSize != 0)
					settings.Font = new Font(fontFamilyName, fontSize);
			}
			catch (XmlException) {
				// error in XML - use defaults
				Program.Output.Error("Unable to read settings file - using defaults");
				settings = DefaultSettings;
			}

			return settings;
		}

		/// <summary>
		/// Gets a <see cref="Settings"/> object with default values.
		/// </summary>
		public static Settings DefaultSettings {
			get {
				// Built lazily on first use. The fields are assigned directly, so the
				// ComponentGapHeight setter logic does not run for the defaults.
				if (defaultSettings == null) {
					defaultSettings = new Settings();
					defaultSettings.foreColor = defaultForeColor;
					defaultSettings.font = new Font("Times", 12);
					defaultSettings.linePen = new Pen(defaultForeColor, defaultLineThickness);
					defaultSettings.componentArcSize = defaultComponentArcSize;
					defaultSettings.componentGapHeight = defaultComponentGapHeight;
					defaultSettings.componentGapWidth = defaultComponentGapWidth;
					defaultSettings.symbolGapHeight = defaultSymbolGapHeight;
					// Computed after the font and symbol gap are set, because it depends on both.
					defaultSettings.adjustedFontHeight = defaultSettings.font.Height + defaultSettings.symbolGapHeight;
					defaultSettings.arrowSize = defaultArrowSize;
					defaultSettings.optimization = true;
					defaultSettings.showBorders = false;
					defaultSettings.drawTitle = true;
				}
				return defaultSettings;
			}
		}

		/// <summary>
		/// Gets the default fully qualified file name for the settings file.
		/// </summary>
		public static string SettingsFileName {
			get {
				// The path is only built once
				if (settingsFileName == null) 
					settingsFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EBNF-Visualizer", "Settings.xml");
				return settingsFileName;
			}
		}

		/// <summary>
		/// Creates an identical copy of the current object.
		/// </summary>
		/// <returns>The cloned object.</returns>
		public object Clone() {
			// Delegates to the copy constructor, so the font and pen are cloned rather than
			// shared.
			return new Settings(this);
		}
	}
}
