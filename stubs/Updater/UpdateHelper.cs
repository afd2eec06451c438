// Stand-in for the updater program behind Fis.Updater.UpdateHelper (not available here): it only says so.
using System.Windows.Forms;

namespace Fis.Updater
{
	public static class UpdateHelper
	{
		public static void RunUpdater(bool devMode, bool skipInstaller, string proxyAddress, uint? proxyPort, string proxyUsername, string proxyPassword, string unknownNullArgument)
		{
			MessageBox.Show("No updater is installed here.", "Check for updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
