/*
 * Preference key names for the selector settings, kept as constants so every reader and writer
 * uses the same spelling.
 */
namespace RMLIB
{
	public static class RMSelectorMgr
	{
		public const string PREF_USEPILLOWDECKS = "UsePillowDecks";
		public const string PREF_INHOLEWASTE = "InHoleWaste";
		public const string PREF_MAXPRIMERSTANDOFF = "MaxPrimerStandoff";
		public const string PREF_SURFACEMINTAIL = "SurfaceMinTail";
		public const string PREF_SURFACEWASTE = "SurfaceWaste";
	}
}
