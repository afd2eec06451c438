namespace Galmevo.CommonDesign.Controls
{
	// Where the loading chart shows a label (explosive, initiation system, intercept, RL).
	public enum LoadDiaShowPosition { Hidden, Left, Right, Inside }
}
