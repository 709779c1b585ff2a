using System.Windows.Forms;

namespace InheritedListView
{
	/// <summary>
	/// The device list of the search window.
	/// </summary>
	public class MyListView : ListView
	{
	}
}
