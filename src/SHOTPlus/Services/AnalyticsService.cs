/*
 * A single shared telemetry instance. Every Track method ends in TrackEvent(name, data), which
 * returns at once while Enabled is false, so callers can track without checking Enabled. SessionID
 * is fixed for the life of the instance and is not added to events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Calnoza.WinForms;

namespace SHOTPlus.Services
{
	// Telemetry: what is tracked while Enabled is written to the session log, one line per event.
	public class AnalyticsService
	{
		public static AnalyticsService Instance { get; } = new AnalyticsService();

		public bool Enabled { get; set; }
		public string UserID { get; set; }
		public string SessionID { get; } = Guid.NewGuid().ToString();

		public void TrackSystemInfo()
		{
			TrackEvent("SystemInfo", new Dictionary<string, string>
			{
				{ "UserID", UserID },
				{ "OS", Environment.OSVersion.ToString() },
				{ "Runtime", Environment.Version.ToString() },
				{ "Is64BitProcess", Environment.Is64BitProcess.ToString() },
				{ "Processors", Environment.ProcessorCount.ToString() },
				{ "Culture", CultureInfo.CurrentCulture.Name },
				{ "Screen", Screen.PrimaryScreen?.Bounds.Size.ToString() },
			});
		}

		public void TrackItemClick(Form form, string itemName, Type itemType)
		{
			// A null form or type gives a null value, which prints as nothing after "=".
			TrackEvent("ItemClick", new Dictionary<string, string> { { "Form", form?.Name }, { "Item", itemName }, { "ItemType", itemType?.Name } });
		}

		public void TrackEvent(string name)
		{
			TrackEvent(name, null);
		}

		public void TrackEvent(string name, IDictionary<string, string> data)
		{
			if (!Enabled)
				return;
			string line = "Analytics event " + name;
			// An event with null or empty data logs the bare name. Otherwise, pairs such as
			// "Form=frmMain, Item=btnOK" follow in the dictionary's enumeration order.
			if (data != null && data.Count > 0)
				line += ": " + string.Join(", ", data.Select(kv => kv.Key + "=" + kv.Value));
			AppUtils.LogSession(line);
		}
	}
}
