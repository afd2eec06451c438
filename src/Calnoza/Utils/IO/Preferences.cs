/*
 * Reads and writes typed settings in an XML element tree, one tree per file. PreferenceMgr loads
 * each store on its first use. NavigatePath hands out nodes over elements of the same tree that
 * all point back at the loading node, so a write through any node changes that tree and Save on
 * any node writes the loading node's file. Reads add no elements; NavigatePath and SetValue create
 * each missing element on their path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Calnoza.WinForms;

namespace Calnoza.Utils.IO
{
	// One XML file per store; a key "A/B" is element A with child B. Array values are <Item> children.
	public class PreferenceNode
	{
		private readonly XElement _Element;
		/// <summary>
		/// The node that loaded the file; a loaded node is its own root, so Save reaches the file
		/// in one step.
		/// </summary>
		private readonly PreferenceNode _Root;
		private readonly string _File;

		private PreferenceNode(XElement element, PreferenceNode root, string file) { _Element = element; _Root = root ?? this; _File = file; }

		internal static PreferenceNode Load(string file)
		{
			XElement root = null;
			try { if (File.Exists(file)) root = XDocument.Load(file).Root; }
			catch (XmlException ex) { AppUtils.LogError("Unreadable preferences " + file + ": " + ex.Message); }
			// A missing file or malformed XML gives an empty Preferences root, which the next Save
			// writes to the same path.
			return new PreferenceNode(root ?? new XElement("Preferences"), null, file);
		}

		private XElement Find(string path, bool create)
		{
			XElement e = _Element;
			// Empty segments are dropped, so "A//B" and "/A/B" find the same element as "A/B", and
			// an empty path returns this node's own element.
			foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Each segment becomes a legal XML name, e.g. "My Key" becomes "My_x0020_Key";
				// lookups encode the same way, so callers always pass plain names.
				string name = XmlConvert.EncodeLocalName(part);
				XElement c = e.Element(name);
				if (c == null)
				{
					if (!create) return null;
					e.Add(c = new XElement(name));
				}
				e = c;
			}
			return e;
		}

		/// <summary>
		/// An element with children (array items or a branch) counts as having no scalar value.
		/// </summary>
		private string Get(string path) { XElement e = Find(path, false); return e == null || e.HasElements ? null : e.Value; }

		private static object Parse(string s, Type t)
		{
			if (t.IsEnum) return Enum.Parse(t, s, true);
			// Invariant culture makes "1.5" read the same under any user locale.
			return t == typeof(string) ? s : Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		}

		private static string Format(object v)
		{
			// The round-trip format gives back the identical double when read.
			if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
			return Convert.ToString(v, CultureInfo.InvariantCulture) ?? "";
		}

		private T Read<T>(string path, T defaultValue)
		{
			string s = Get(path);
			if (s == null) return defaultValue;
			// An unparseable or out-of-range value falls back to the default, e.g. asInteger("X",
			// 5) on "abc" or "99999999999" returns 5.
			try { return (T)Parse(s, typeof(T)); }
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException) { return defaultValue; }
		}

		public bool asBool(string path, bool defaultValue) { return Read(path, defaultValue); }
		public bool asBool(string path) { return Read(path, false); }
		public int asInteger(string path, int defaultValue) { return Read(path, defaultValue); }
		public int asInteger(string path) { return Read(path, 0); }
		public double asDouble(string path, double defaultValue) { return Read(path, defaultValue); }
		public double asDouble(string path) { return Read(path, 0.0); }
		public string asString(string path, string defaultValue) { return Get(path) ?? defaultValue; }
		public string[] asStringArray(string path) { return (string[])asObject(path, typeof(string[])); }
		/// <summary>
		/// The default here is the enum's zero value.
		/// </summary>
		public object asEnum(string path, Type enumType) { return asEnum(path, enumType, Activator.CreateInstance(enumType)); }

		public object asEnum(string path, Type enumType, object defaultValue)
		{
			string s = Get(path);
			try { return s == null ? defaultValue : Enum.Parse(enumType, s, true); }
			catch (ArgumentException) { return defaultValue; }
		}

		// An array type reads the <Item> children (empty array when missing); any other type the value (null when missing).
		public object asObject(string path, Type type)
		{
			XElement e = Find(path, false);
			// Unlike the typed readers, a parse error here reaches the caller.
			if (!type.IsArray) return e == null ? null : Parse(e.Value, type);
			string[] items = e == null ? new string[0] : e.Elements("Item").Select(x => x.Value).ToArray();
			Array a = Array.CreateInstance(type.GetElementType(), items.Length);
			for (int i = 0; i < items.Length; i++) a.SetValue(Parse(items[i], type.GetElementType()), i);
			return a;
		}

		public bool DoesPathExist(string path) { return Find(path, false) != null; }
		/// <summary>
		/// The path is created even when the node is only read, and the new node shares this node's
		/// root.
		/// </summary>
		public PreferenceNode NavigatePath(string path) { return new PreferenceNode(Find(path, true), _Root, null); }
		internal void RemovePath(string path) { Find(path, false)?.Remove(); }
		public void SetDouble(string path, double value) { SetValue(path, value); }
		public void SetInteger(string path, int value) { SetValue(path, value); }

		public void SetValue(string path, object value)
		{
			XElement e = Find(path, true);
			// Clearing first drops an old scalar or old items, so a switch between array and
			// scalar leaves nothing behind.
			e.RemoveNodes();
			// Each array element becomes one Item child, e.g. {"a","b"} becomes
			// <Item>a</Item><Item>b</Item>.
			if (value is Array)
				foreach (object v in (Array)value) e.Add(new XElement("Item", Format(v)));
			else
				e.Value = Format(value);
		}

		public void Save()
		{
			// A navigated node has no file path of its own and writes through the root.
			if (_Root != this) { _Root.Save(); return; }
			Directory.CreateDirectory(Path.GetDirectoryName(_File));
			_Element.Save(_File);
		}
	}

	// UserData and MachineData are the same objects as AppUtils.UserData / AppUtils.MachineData.
	public static class PreferenceMgr
	{
		private static PreferenceNode _UserData, _MachineData;
		/// <summary>
		/// Loaded on first access and kept for the rest of the run.
		/// </summary>
		public static PreferenceNode UserData { get { return _UserData ?? (_UserData = PreferenceNode.Load(Path.Combine(AppUtils.AppDataFolder, "UserData.xml"))); } }
		public static PreferenceNode MachineData { get { return _MachineData ?? (_MachineData = PreferenceNode.Load(Path.Combine(AppUtils.AppDataFolder, "MachineData.xml"))); } }
	}
}
