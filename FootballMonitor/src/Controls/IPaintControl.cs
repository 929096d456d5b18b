using System.Windows.Forms;

namespace FootballMonitor.Controls
{
	/// <summary>
	/// A parent that paints its background for a child: the clip rectangle's location is minus the
	/// child's location.
	/// </summary>
	public interface IPaintControl
	{
		void InvokePaintBackground(PaintEventArgs e);
	}
}
