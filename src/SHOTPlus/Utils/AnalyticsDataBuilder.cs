/*
 * Collects string properties for an analytics event. A repeated key overwrites the earlier value.
 * ToDictionary returns a copy, so later Adds do not change a dictionary already handed out.
 */
using System.Collections.Generic;
using System.Globalization;

namespace SHOTPlus.Utils
{
	public class AnalyticsDataBuilder
	{
		private static readonly string[] _ByteUnits = { "B", "KB", "MB", "GB", "TB" };

		protected IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

		public void Add(string key, string value)
		{
			Properties[key] = value;
		}

		// 1536 gives "1.5 KB".
		public void AddAmountOfBytes(string key, long bytes)
		{
			double amount = bytes;
			int unit = 0;
			// Division stops at TB, so 2048 TB stays "2048 TB". Values below 1024 bytes have no
			// decimals; larger ones have at most one, with "." as the separator.
			while (amount >= 1024 && unit < _ByteUnits.Length - 1)
			{
				amount /= 1024;
				unit++;
			}
			Add(key, amount.ToString(unit == 0 ? "0" : "0.#", CultureInfo.InvariantCulture) + " " + _ByteUnits[unit]);
		}

		public IDictionary<string, string> ToDictionary()
		{
			return new Dictionary<string, string>(Properties);
		}
	}
}
