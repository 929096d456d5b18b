using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FootballMonitor.Controls
{
	/// <summary>
	/// The base form of the screens: paints the settings' background image, scaled as CScores
	/// scales it, for itself and for the controls that ask for it.
	/// </summary>
	public class FMForm : Form, IPaintControl
	{
		protected CSettings settings;
		private Image img;

		public FMForm(CSettings settings)
		{
			this.settings=settings;
			img=new Bitmap(Path.Combine(settings.path,settings.backgroundimage));
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			InvokePaintBackground(new PaintEventArgs(e.Graphics,ClientRectangle));
		}

		public void InvokePaintBackground(PaintEventArgs e)
		{
			float scale=1.0f;

			switch((int)CurrentAutoScaleDimensions.Width)
			{
				case 128:
					scale=1.39f;
					break;
				case 192:
					scale=2;
					break;
			}

			e.Graphics.DrawImage(img,new Rectangle(e.ClipRectangle.X,e.ClipRectangle.Y,(int)(img.Width*scale/2),(int)(img.Height*scale/2)),new Rectangle(0,0,img.Width,img.Height),GraphicsUnit.Pixel);
		}
	}
}
