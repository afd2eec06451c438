using System;
using System.IO;
using Calnoza.Utils.IO;
using Calnoza.WinForms;
using Xunit;

namespace SPUG.Tests
{
	public class PreferenceTests
	{
		[Fact]
		public void PathsDefaultsArraysAndEnumsSurviveASave()
		{
			string file = Path.Combine(TestApp.DataFolder, "SPUG", "UserData.xml");
			var prefs = AppUtils.UserData;
			Assert.Same(prefs, PreferenceMgr.UserData);
			prefs.SetValue("Test/Deep/Value", 2.5);
			prefs.SetValue("Test/Flag", true);
			prefs.SetValue("Test/Names", new[] { "a", "b" });
			prefs.SetValue("Test/Visible", new[] { true, false });
			prefs.SetValue("Test/Level", LogLevel.debug);
			prefs.SetValue("Test/Bad", "not a number");
			AppUtils.SavePreferences();

			var reread = (PreferenceNode)typeof(PreferenceNode).GetMethod("Load", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
				.Invoke(null, new object[] { file });
			Assert.Equal(2.5, reread.asDouble("Test/Deep/Value"));
			Assert.True(reread.DoesPathExist("Test/Deep"));
			Assert.Equal(2.5, reread.NavigatePath("Test/Deep").asDouble("Value", 0));
			Assert.True(reread.asBool("Test/Flag", false));
			Assert.Equal(new[] { "a", "b" }, reread.asStringArray("Test/Names"));
			Assert.Equal(new[] { true, false }, (bool[])reread.asObject("Test/Visible", typeof(bool[])));
			Assert.Equal(LogLevel.debug, reread.asEnum("Test/Level", typeof(LogLevel), LogLevel.info));

			// Missing or unreadable values give the default; a missing array is empty.
			Assert.Equal(7, reread.asInteger("Test/Bad", 7));
			Assert.Equal(0, reread.asInteger("Test/Missing"));
			Assert.Equal("x", reread.asString("Test/Missing", "x"));
			Assert.Empty(reread.asStringArray("Test/Missing"));
			Assert.Equal(LogLevel.error, reread.asEnum("Test/Bad", typeof(LogLevel)));
			Assert.False(reread.DoesPathExist("Test/Missing"));
		}
	}
}
