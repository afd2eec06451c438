namespace Galmevo.CommonDesign
{
	public interface IBlastContext
	{
		SPDefaultValues SPDefaultValues { get; }
		double HoleTargetRadius { get; set; }
	}

	// The blast currently open (null with no project).
	public static class BlastContext
	{
		public static IBlastContext Context { get; set; }
	}

	public class SPDefaultValues
	{
		public double AutoConnectDist { get; set; }
	}
}
