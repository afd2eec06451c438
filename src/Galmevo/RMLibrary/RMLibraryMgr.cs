/*
 * Holds only the name of the library's preferences node.
 */
namespace Galmevo.RMLibrary
{
	public static class RMLibraryMgr
	{
		public const string PREF_NODENAME = "RMLibrary";
	}
}
