using System;
using System.Drawing;

namespace FootballMonitor.Controls.Windows.Forms
{
	/// <summary>
	/// A ButtonEx that each click selects or clears; ToggleImage is drawn while it is selected.
	/// </summary>
	public class ToggleButton : ButtonEx
	{
		private Image toggleimage;
		private bool selected;

		public Image ToggleImage
		{
			get { return toggleimage; }
			set { toggleimage=value; Invalidate(); }
		}

		public bool Selected
		{
			get { return selected; }
			set { selected=value; Invalidate(); }
		}

		protected override Image CurrentImage()
		{
			if(selected && toggleimage!=null)
			{
				return toggleimage;
			}
			return base.CurrentImage();
		}

		protected override void OnClick(EventArgs e)
		{
			Selected=!selected;
			base.OnClick(e);
		}
	}
}
