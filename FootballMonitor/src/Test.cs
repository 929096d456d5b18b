/*
 * An empty control whose constructor calls an initializer that does nothing.
 */
using System.Windows.Forms;

namespace FootballMonitor
{
	public class Test : Control
	{
		public Test()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
		}
    }
}
