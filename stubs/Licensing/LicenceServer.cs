// Stand-in for the licence server (licence requests, product keys): it always refuses.
namespace Licensing
{
	public static class LicenceServer
	{
		public static bool RequestLicence(string productId, string userName, string machineName) { return false; }
		public static bool ActivateKey(string productId, string productKey) { return false; }
	}
}
