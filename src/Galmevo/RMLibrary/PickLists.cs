namespace Galmevo.RMLibrary
{
	// The project's product pick lists (filled by the project with issue E).
	public class PickLists { }
}
