/*
 * Holds one designer element's layout: its position, its size, connection anchors keyed by Guid,
 * and free-form string pairs. It converts this to and from a DesignerData XML element. Serialize
 * writes Position and Size as invariant-culture "x,y" text, then the Extra and ConnectionAnchors
 * children. The static Deserialize reads that same shape back, but only while LoadDesignerData is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
	public class DesignerData
	{
		/// <summary>
		/// A process-wide switch read by Deserialize; while it is false, every call returns null
		/// whatever the element holds.
		/// </summary>
		public static bool LoadDesignerData { get; set; }

		public DesignerData()
		{
			ConnectionAnchors = new Dictionary<Guid, string>();
			Extra = new Dictionary<string, string>();
		}

		public Point Position { get; set; }
		public Size Size { get; set; }
		public Dictionary<Guid, string> ConnectionAnchors { get; set; }
		public Dictionary<string, string> Extra { get; set; }

		public void ReassignConnectionID(Guid oldID, Guid newID)
		{
			// An unknown oldID leaves the map unchanged; if newID is already a key, Add throws
			// after oldID has been removed.
			if (!ConnectionAnchors.ContainsKey(oldID)) return;
			var data = ConnectionAnchors[oldID];
			ConnectionAnchors.Remove(oldID);
			ConnectionAnchors.Add(newID, data);
		}

		public void OffsetPosition(Point p)
		{
			// For example, Position (10,20) offset by (5,-3) becomes (15,17).
			Position = new Point { X = Position.X + p.X, Y = Position.Y + p.Y };
		}

		public XElement Serialize()
		{
			var sp = PointToString(Position);
			var ss = SizeToString(Size);
			if (Extra == null) Extra = new Dictionary<string, string>(); //Avoid NullRef

			// Each pair becomes a Key element whose Name attribute holds the key and whose text
			// holds the value, the shape Deserialize reads back.
			XElement extra = new XElement("Extra", Extra.Select(kv => new XElement("Key",
				new XAttribute("Name", kv.Key),
				new XText(kv.Value))));

			return new XElement("DesignerData",
				new XElement("Position", sp),
				new XElement("Size", ss),
				extra,
				new XElement("ConnectionAnchors",
					ConnectionAnchors.Select(i => new XElement("Connection", new XAttribute("Anchor", i.Value), new XAttribute("ID", i.Key)))));
		}

		public static DesignerData Deserialize(XElement element)
		{
			if (!LoadDesignerData)
			{
				return null;
			}

			//ToDictionary may throw on missing or duplicate keys
			Dictionary<string, string> extra = new Dictionary<string, string>();
			try
			{
				// A missing Extra element makes the ?. chain yield null, so extra ends up null. A
				// missing or repeated Name throws before the assignment, and the catch keeps the
				// empty dictionary.
				extra = element.Element("Extra")?.Elements().ToDictionary(i => i.Attribute("Name")?.Value, i => i.Value);
			}
			catch
			{
				// ignored
			}
			// The returned query is lazy, so Guid parsing runs inside ToDictionary below. A
			// malformed or repeated ID therefore throws from Deserialize, not inside
			// ConstructAnchors's try.
			IEnumerable<KeyValuePair<Guid, string>> anchorsEnum = ConstructAnchors(element);

			//Get the stringed values for position and size of the designer data
			XElement stringPosition = element.Element("Position");
			XElement stringSize = element.Element("Size");
			Point point = Point.Empty;
			Size size = Size.Empty;

			//If they exist, parse them
			if (stringPosition != null && stringSize != null)
			{
				// Both elements must exist; if either is missing, both values stay empty.
				point = ParsePoint(stringPosition.Value);
				size = ParseSize(stringSize.Value);
			}

			return new DesignerData
			{
				Position = point,
				Size = size,
				ConnectionAnchors = anchorsEnum.ToDictionary(x => x.Key, x => x.Value),
				Extra = extra
			};
		}

		private static IEnumerable<KeyValuePair<Guid, string>> ConstructAnchors(XContainer element)
		{
			IEnumerable<KeyValuePair<Guid, string>> anchorsEnum = Enumerable.Empty<KeyValuePair<Guid, string>>();

			try
			{
				XElement anchors = element.Element("ConnectionAnchors");
				if (anchors != null)
				{
					IEnumerable<XElement> connectionElements = anchors.Elements("Connection")
						.Where(i => i.Attribute("ID") != null && i.Attribute("Anchor") != null);

					anchorsEnum = connectionElements
						.Select(i => new KeyValuePair<Guid, string>(
							new Guid(i.Attribute("ID").Value),
							i.Attribute("Anchor").Value));
				}
			}
			catch
			{
				// ignored
			}

			return anchorsEnum;
		}

		//Extra helpers
		public static string SizeToString(Size p)
		{
			var ci = System.Globalization.CultureInfo.InvariantCulture;
			// Invariant formatting keeps the text independent of the machine culture, so
			// ParsePoint and ParseSize read it back the same way.
			return p.Width.ToString(ci.NumberFormat) + "," + p.Height.ToString(ci.NumberFormat);
		}

		public static Size ParseSize(string value)
		{
			if (value == null) return Size.Empty;
			var fields = value.Split(',');
			// Anything other than exactly two fields, such as "5" or "1,2,3", yields Size.Empty.
			if (fields.Length != 2) return Size.Empty;
			var ci = System.Globalization.CultureInfo.InvariantCulture;
			// A field that fails to parse becomes 0, so "12,abc" gives a size of (12,0).
			int.TryParse(fields[0], System.Globalization.NumberStyles.Any, ci.NumberFormat, out var x);
			int.TryParse(fields[1], System.Globalization.NumberStyles.Any, ci.NumberFormat, out var y);
			return new Size(x, y);
		}

		public static string PointToString(Point p)
		{
			var ci = System.Globalization.CultureInfo.InvariantCulture;
			return p.X.ToString(ci.NumberFormat) + "," + p.Y.ToString(ci.NumberFormat);
		}

		public static Point ParsePoint(string value)
		{
			// Follows the same rules as ParseSize: null or a wrong field count gives Point.Empty,
			// and an unparsable field gives 0.
			if (value == null) return Point.Empty;
			var fields = value.Split(',');
			if (fields.Length != 2) return Point.Empty;
			var ci = System.Globalization.CultureInfo.InvariantCulture;
			int.TryParse(fields[0], System.Globalization.NumberStyles.Any, ci.NumberFormat, out var x);
			int.TryParse(fields[1], System.Globalization.NumberStyles.Any, ci.NumberFormat, out var y);
			return new Point(x, y);
		}
	}
}
