using System.IO;
using Calnoza.Utils.IO;
using Calnoza.WinForms;
using Xunit;

namespace SPUG.Tests
{
	public class PreferenceTests
	{
		[Fact]
		public void PathsArraysAndUnreadableValuesAfterASave()
		{
			AppUtils.UserData.SetValue("Test/Deep/Value", 2.5);
			AppUtils.UserData.SetValue("Test/Names", new[] { "a", "b" });
			AppUtils.UserData.SetValue("Test/Bad", "not a number");
			AppUtils.SavePreferences();
			var reread = (PreferenceNode)typeof(PreferenceNode).GetMethod("Load", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
				.Invoke(null, new object[] { Path.Combine(TestApp.DataFolder, "SPUG", "UserData.xml") });
			Assert.Equal(2.5, reread.NavigatePath("Test/Deep").asDouble("Value", 0));
			Assert.Equal(new[] { "a", "b" }, reread.asStringArray("Test/Names"));
			Assert.Empty(reread.asStringArray("Test/Missing"));
			Assert.Equal(7, reread.asInteger("Test/Bad", 7));    // unreadable: the default
			Assert.Equal(LogLevel.error, reread.asEnum("Test/Bad", typeof(LogLevel)));
		}
	}
}
