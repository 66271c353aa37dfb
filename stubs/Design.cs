// Stand-in for the NinjaTrader 7 host: property-grid attributes and colour serialization (NinjaTrader.Gui.Design).
using System;
using System.Drawing;
using System.Globalization;

namespace NinjaTrader.Gui.Design
{
	[AttributeUsage(AttributeTargets.All)]
	public class DisplayNameAttribute : Attribute
	{
		public DisplayNameAttribute(string displayName)
		{
			DisplayName = displayName;
		}

		public string DisplayName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public class GridCategoryAttribute : Attribute
	{
		public GridCategoryAttribute(string category)
		{
			Category = category;
		}

		public string Category { get; private set; }
	}

	// Colours as text for saved settings: named colours by name, others as "A,R,G,B".
	public static class SerializableColor
	{
		public static string ToString(Color color)
		{
			if (color.IsEmpty)
				return "Empty";
			if (color.IsKnownColor || color.IsNamedColor)
				return color.Name;
			return string.Join(",", color.A.ToString(CultureInfo.InvariantCulture), color.R.ToString(CultureInfo.InvariantCulture),
				color.G.ToString(CultureInfo.InvariantCulture), color.B.ToString(CultureInfo.InvariantCulture));
		}

		public static Color FromString(string text)
		{
			string t = (text ?? "").Trim();
			if (t.Length == 0 || t == "Empty")
				return Color.Empty;
			if (t.StartsWith("#"))
				return ColorTranslator.FromHtml(t);
			if (t.IndexOf(',') >= 0)
			{
				string[] parts = t.Split(',');
				if (parts.Length != 3 && parts.Length != 4)
					throw new FormatException("A colour is a name or \"A,R,G,B\"/\"R,G,B\": '" + text + "'.");
				int[] v = new int[parts.Length];
				for (int i = 0; i < parts.Length; i++)
					v[i] = int.Parse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
				return parts.Length == 4 ? Color.FromArgb(v[0], v[1], v[2], v[3]) : Color.FromArgb(v[0], v[1], v[2]);
			}
			Color named = Color.FromName(t);
			if (!named.IsKnownColor)
				throw new FormatException("Unknown colour name '" + text + "'.");
			return named;
		}
	}
}
