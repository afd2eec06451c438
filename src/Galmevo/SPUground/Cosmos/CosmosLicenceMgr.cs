/*
 * Requests a licence for one fixed product for the current user and machine, logs whether it was
 * granted, and posts an error notification when it is refused.
 */
using System;
using Calnoza.WinForms;
using Licensing;

namespace Galmevo.SPUground.Cosmos
{
	public static class CosmosLicenceMgr
	{
		private const string PRODUCT_ID = "SPUG2PRO";

		public static bool UsingLegacyProductKey { get; set; }

		public static bool RequestLicence()
		{
			bool granted = LicenceServer.RequestLicence(PRODUCT_ID, Environment.UserName, Environment.MachineName);
			AppUtils.LogInfo("Licence request for " + PRODUCT_ID + (granted ? " granted" : " refused"));
			if (!granted) NotificationMgr.PostNotification(new NotificationInformError { InformMessage = "The licence request was refused." });
			return granted;
		}
	}
}
