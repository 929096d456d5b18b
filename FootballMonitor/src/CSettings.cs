using System.Collections;
using System.Drawing;

namespace FootballMonitor
{
	/// <summary>
	/// The look and the watch lists that the screens share; the caller fills it.
	/// </summary>
	public class CSettings
	{
		public Color forecolor;
		/// <summary>
		/// The folder that holds the background image.
		/// </summary>
		public string path;
		public string backgroundimage;
		public ArrayList watchteams;
		public ArrayList watchcompetitions;
	}
}
