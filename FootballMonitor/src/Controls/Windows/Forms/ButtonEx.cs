using System.Drawing;
using System.Windows.Forms;

namespace FootballMonitor.Controls.Windows.Forms
{
	/// <summary>
	/// A button drawn from its background image, and from ActiveBackgroundImage while it is pressed.
	/// </summary>
	public class ButtonEx : Control
	{
		private Image activebackgroundimage;
		private BorderStyle borderstyle=BorderStyle.FixedSingle;
		private bool pressed;

		public Image ActiveBackgroundImage
		{
			get { return activebackgroundimage; }
			set { activebackgroundimage=value; Invalidate(); }
		}

		public BorderStyle BorderStyle
		{
			get { return borderstyle; }
			set { borderstyle=value; Invalidate(); }
		}

		/// <summary>
		/// The image to draw now; null draws the BackColor.
		/// </summary>
		protected virtual Image CurrentImage()
		{
			if(pressed && activebackgroundimage!=null)
			{
				return activebackgroundimage;
			}
			return BackgroundImage;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			pressed=true;
			Invalidate();
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			pressed=false;
			Invalidate();
			base.OnMouseUp(e);
		}

		/// <summary>
		/// A click comes before the mouse up, and what it opens may take that mouse up.
		/// </summary>
		protected override void OnClick(System.EventArgs e)
		{
			pressed=false;
			Invalidate();
			base.OnClick(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Image img=CurrentImage();
			if(img!=null)
			{
				e.Graphics.DrawImage(img,ClientRectangle,new Rectangle(0,0,img.Width,img.Height),GraphicsUnit.Pixel);
			}
			else
			{
				SolidBrush back=new SolidBrush(BackColor);
				e.Graphics.FillRectangle(back,ClientRectangle);
				back.Dispose();
			}

			StringFormat format=new StringFormat();
			format.Alignment=StringAlignment.Center;
			format.LineAlignment=StringAlignment.Center;
			SolidBrush text=new SolidBrush(ForeColor);
			e.Graphics.DrawString(Text,Font,text,ClientRectangle,format);
			text.Dispose();

			if(borderstyle!=BorderStyle.None)
			{
				Pen border=new Pen(ForeColor);
				e.Graphics.DrawRectangle(border,0,0,Width-1,Height-1);
				border.Dispose();
			}
		}
	}
}
