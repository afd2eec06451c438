using System;
using System.IO;
using System.Linq;

namespace Calnoza.Utils
{
	public static class CalnozaUtils
	{
		// Characters no file system of Windows or Linux accepts in a file name.
		private static readonly char[] _BadChars = Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*").Distinct().ToArray();

		public static string MakeSafeFilename(string name, char replacement)
		{
			char[] c = (name ?? "").ToCharArray();
			for (int i = 0; i < c.Length; i++) if (Array.IndexOf(_BadChars, c[i]) >= 0 || c[i] < ' ') c[i] = replacement;
			return new string(c);
		}

		// Shortens a path to at most maxChars by replacing its middle folders with "...", e.g. C:\...\Mine\blast.suz.
		public static string LimitFilePathToNChars(string path, int maxChars)
		{
			if (path == null || path.Length <= maxChars) return path;
			string head = Path.GetPathRoot(path) + "...";
			int keep = maxChars - head.Length;
			if (keep <= 0) return "..." + path.Substring(path.Length - Math.Max(0, maxChars - 3));
			string tail = path.Substring(path.Length - keep);
			int cut = tail.IndexOfAny(new[] { '\\', '/' });
			return head + (cut >= 0 ? tail.Substring(cut) : tail);
		}
	}
}
