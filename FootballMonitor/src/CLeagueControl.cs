/*
 * Draws a scrollable league table inside a Windows Forms control, with one row for each string
 * array in Data and a header band whose labels come from CTexts. OnPaint scales every column
 * position and row height by a ratio picked from the parent form's auto-scale dimensions. When
 * DoubleBufferEnabled is set, it draws into an offscreen bitmap and copies that to the screen at
 * the end. Mouse down, move and up together form a drag that changes offset, the shared scroll
 * position that the drawing calls subtract. The position and team columns ignore the horizontal
 * offset, so they stay in place while the numeric columns slide under them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FootballMonitor.Controls;

namespace FootballMonitor
{
	public class CLeagueControl : Control
	{
		/// <summary>
		/// Column x positions and widths in unscaled pixels. Each position is the previous position
		/// plus its width (16+90=106, 106+15=121), so changing one width means shifting every
		/// column after it; OnPaint multiplies them all by ratio.
		/// </summary>
		private const int columnpospos=0;
		private const int columnwidthpos=16;
		private const int columnposteam=16;
		private const int columnwidthteam=90;
		private const int columnpospts=106;
		private const int columnwidthpts=15;
		private const int columnposplayed=121;
		private const int columnwidthplayed=15;
		private const int columnposwon=136;
		private const int columnwidthwon=15;
		private const int columnposdrawn=151;
		private const int columnwidthdrawn=15;
		private const int columnposlost=166;
		private const int columnwidthlost=15;
		private const int columnposgoalsfor=181;
		private const int columnwidthgoalsfor=17;
		private const int columnposgoalsagainst=198;
		private const int columnwidthgoalsagainst=17;
		/// <summary>
		/// The right edge of the table is 215+19=234, the width of the title band in OnPaint. The
		/// drag clamp and the horizontal lines use this sum too.
		/// </summary>
		private const int columnposgoaldifference=215;
		private const int columnwidthgoaldifference=19;
		/// <summary>
		/// Heights of the header band and of each row in unscaled pixels; before scaling, the
		/// content height is titleheight+rows*rowheight.
		/// </summary>
		private const int titleheight=12;
		private const int rowheight=12;

		/// <summary>
		/// Indices into each row's string array, not the display order: points is at index 9 but is
		/// drawn third. A row needs at least 10 entries for OnPaint to draw it.
		/// </summary>
		private const int columnpos=0;
		private const int columnteam=1;
		private const int columnplayed=2;
		private const int columnwon=3;
		private const int columndrawn=4;
		private const int columnlost=5;
		private const int columngoalsfor=6;
		private const int columngoalsagainst=7;
		private const int columngoaldifference=8;
		private const int columnpts=9;

		private CSettings settings;
		private CTexts texts;
		/// <summary>
		/// Each element is read through the column indices above; while this is null, OnPaint draws
		/// nothing and dragging does nothing.
		/// </summary>
		private System.Collections.ArrayList data; // string[] stristanding
		/// <summary>
		/// Drag state: originalpos is the pointer position at mouse down and startoffset is the
		/// offset at that moment. offset is the current scroll amount in scaled pixels, which the
		/// drawing calls subtract.
		/// </summary>
		private bool dragging;
		private Point originalpos=new Point(0,0);
		private Point startoffset=new Point(0,0);
		private Point offset=new Point(0,0);
		/// <summary>
		/// Set by each OnPaint and reused by OnMouseMove for its clamps, so the drag limits follow
		/// the last paint.
		/// </summary>
		private float ratio=1f;
		private SolidBrush backColorBrush=new SolidBrush(Color.White);
		private Pen linepen=new Pen(Color.White);
		/// <summary>
		/// textbrush draws the header labels, points, position and team; maintextbrush, recoloured
		/// by SetTexts, draws the other numeric columns.
		/// </summary>
		private SolidBrush textbrush=new SolidBrush(Color.Black);
		private SolidBrush maintextbrush=new SolidBrush(Color.White);
		/// <summary>
		/// titlebrush backs the header band and the fixed columns; pointsbrush backs the points
		/// column.
		/// </summary>
		private SolidBrush titlebrush=new SolidBrush(Color.FromArgb(74,125,181));
		private SolidBrush pointsbrush=new SolidBrush(Color.FromArgb(197,240,96));

		#region Class fields
		private bool doubleBufferEnabled;
		private Graphics bufferGraphics;
		#endregion

		#region Instance fields
		/// <summary>
		/// Counter bumped by RegisterSequentialPainting; the buffer is presented only while it
		/// equals this control's SequentialPaintingToken.
		/// </summary>
		private int registeredSequentialPaintingToken;
		private Bitmap bufferBitmap;
		#endregion

		#region Constants
		/// <summary>
		/// Starts at int.MinValue, but the constructor overwrites it, which a readonly field allows
		/// only there.
		/// </summary>
		private readonly int SequentialPaintingToken = int.MinValue;
		#endregion

		#region Constructor and Destructor
		public CLeagueControl() {

			// The counter starts at 0, so this stores 1, and IsSequentialPaintingComplete stays
			// true unless RegisterSequentialPainting is called again.
			SequentialPaintingToken = RegisterSequentialPainting();
		}
		#endregion

		/// <summary>
		/// Releases the drawing objects and the offscreen buffer whatever the disposing flag is,
		/// then lets the base control clean up.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			backColorBrush.Dispose();
			linepen.Dispose();
			textbrush.Dispose();
			maintextbrush.Dispose();
			titlebrush.Dispose();
			pointsbrush.Dispose();

			if(bufferBitmap != null) 
			{
				bufferBitmap.Dispose();
			}
		
			if(bufferGraphics != null) 
			{
				bufferGraphics.Dispose();
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Must run before the control paints with data, because OnPaint reads header labels from
		/// texts. The settings' forecolor becomes the colour of the played-to-goal-difference
		/// figures.
		/// </summary>
		public void SetTexts(CSettings settings, CTexts txts) 
		{
			this.settings=settings;
			maintextbrush.Color=settings.forecolor;
			texts=txts;
		}

		/// <summary>
		/// Starts a drag by remembering the current offset and the pointer position, so OnMouseMove
		/// can add the pointer's travel to that offset.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) 
		{
			try 
			{
			    startoffset=offset;
				base.OnMouseDown(e);
				originalpos=new Point(e.X,e.Y);
				dragging=true;
			} 
			catch(Exception ex) 
			{
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Scrolls by the distance the pointer moved since mouse down, in the opposite direction.
		/// Pressing at y=100 and moving to y=70 adds 30 to the vertical offset, which moves the
		/// table up.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) 
		{
			try 
			{
				int newxoffset;
				int newyoffset;
				base.OnMouseMove (e);
				if(dragging && data!=null) 
				{
					// When all rows fit, the vertical offset stays pinned at 0. Otherwise it is
					// clamped to [0, content height - control height]. For example, 20 rows give
					// 12+240=252 px of content; in a 200 px control the offset can reach 52. The
					// content is measured with the ratio of the last paint, as OnPaint draws it.
					if((titleheight+data.Count*rowheight)*ratio<Height) 
					{
						newyoffset=0;
					} 
					else 
					{
						newyoffset=startoffset.Y+(originalpos.Y-e.Y);
						if (newyoffset<0) 
						{
							newyoffset=0;
						}
						if(newyoffset>(int)((titleheight+(data.Count*rowheight))*ratio-Height)) 
						{
							newyoffset=(int)((titleheight+(data.Count*rowheight))*ratio-Height);
						}
					}
					
					// The same rule applies horizontally against the table width of 234 scaled
					// pixels. At ratio 1 in a 240 px wide control no horizontal scroll is
					// possible; at ratio 2 the width is 468 and the offset can reach 228.
					if((columnposgoaldifference+columnwidthgoaldifference)*ratio<Width) 
					{
						newxoffset = 0;
					} 
					else 
					{
						newxoffset = startoffset.X+(originalpos.X-e.X);
						if (newxoffset<0) 
						{
							newxoffset=0;
						}
						if (newxoffset>(int)((columnposgoaldifference+columnwidthgoaldifference)*ratio-Width)) 
						{
							newxoffset=(int)((columnposgoaldifference+columnwidthgoaldifference)*ratio-Width);
						}
					}
			
					// Repaints only when the clamped offset actually changed, so dragging against
					// a limit causes no redraws.
					if (newxoffset!=offset.X || newyoffset!=offset.Y)
					{
						offset=new Point(newxoffset,newyoffset);
						Invalidate();
					}
				}
			} 
			catch(Exception ex) 
			{
			    MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Ends the drag; offset keeps its value, so the next drag continues from there.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) 
		{
			try 
			{
				base.OnMouseUp (e);
				dragging=false;
			} 
			catch(Exception ex) 
			{
				MessageBox.Show(ex.ToString());
			}
		}		

		#region Class method implementation
		/// <summary>
		/// Turning this on creates a bitmap sized to the current client area, and turning it off
		/// frees it; setting the same value again does nothing.
		/// </summary>
		public bool DoubleBufferEnabled
		{
			get
			{
				return doubleBufferEnabled;
			}
			set
			{
				if (doubleBufferEnabled != value)
				{
					doubleBufferEnabled = value;

					if (doubleBufferEnabled)
						UpdateDoubleBuffer();
					else
						DisposeDoubleBuffer();
				}
			}
		}

		/// <summary>
		/// This method disposes of our offscreen image (if we have one) and
		/// its offscreen Graphics generation tool
		/// </summary>
		private void DisposeDoubleBuffer()
		{
			if (bufferGraphics != null)
			{
				bufferGraphics.Dispose();
				bufferGraphics = null;
			}

			if (bufferBitmap != null)
			{
				bufferBitmap.Dispose();
				bufferBitmap = null;
			}
		}

		/// <summary>
		/// Frees the old buffer first and rebuilds it at the current client size; OnResize calls
		/// this so the bitmap follows the control's size.
		/// </summary>
		private void UpdateDoubleBuffer()
		{
			DisposeDoubleBuffer();
			
			bufferBitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
			bufferGraphics = Graphics.FromImage(bufferBitmap);
		}

		protected Graphics DoubleBuffer
		{
			get
			{
				return bufferGraphics;
			}
		}

		/// <summary>
		/// Returns the surface OnPaint draws on: the offscreen graphics when buffering is on,
		/// created here if it was freed, or else the control's own graphics.
		/// </summary>
		protected Graphics GetPresentationMedium(Graphics controlGraphics)
		{
			if (DoubleBufferEnabled)
			{
				if (DoubleBuffer == null)
					UpdateDoubleBuffer();

				return DoubleBuffer;
			}
			else
				return controlGraphics;
		}

		/// <summary>
		/// Given a graphics object provided by the Control system for display,
		/// draw our double-buffered bitmap to it
		/// </summary>
		/// <param name="controlGraphics">The Control-provided graphics object
		/// to draw our double buffered bitmap on to</param>
		protected void DrawDoubleBuffer(Graphics controlGraphics)
		{
			if (DoubleBufferEnabled)
			{
				controlGraphics.DrawImage(bufferBitmap, 0, 0);
			}
			else
				throw new InvalidOperationException("A call to this method is only valid when the DoubleBufferEnabled property is set to true.");
		}

		/// <summary>
		/// Copies the finished offscreen image to the screen only when buffering is on and the
		/// token still matches. Without buffering, the drawing already went straight to the screen.
		/// </summary>
		protected void NotifyPaintingComplete(int sequentialPaintingToken,
			PaintEventArgs args)
		{
			if (IsSequentialPaintingComplete(sequentialPaintingToken) &&
				DoubleBufferEnabled)
			{
				DrawDoubleBuffer(args.Graphics);
			}
		}

		protected bool IsSequentialPaintingComplete(int sequentialPaintingToken)
		{
			return registeredSequentialPaintingToken == sequentialPaintingToken;
		}

		/// <summary>
		/// Since we have gone through the exercise of making our reused OnPaint()
		/// method accessible to both our double-buffering and non-buffered
		/// renderings (don't forget inheritors of this class still have the
		/// ability to override OnPaint()), decouple this code from the Control
		/// system.
		/// </summary>
		/// <param name="args"></param>
		protected void RaisePaintEvent(PaintEventArgs args)
		{
			PaintEventArgs useArgs;

			// With buffering on, the base Paint handlers receive the offscreen graphics, so their
			// drawing lands in the same bitmap.
			if (DoubleBufferEnabled)
				useArgs = new PaintEventArgs(DoubleBuffer, args.ClipRectangle);
			else
				useArgs = args;

			base.OnPaint(useArgs);
		}


		/// <summary>
		/// This method increments our sequential painting token. It is called
		/// by the constructor.
		/// </summary>
		/// <returns>the Token that corresponds to the last registered sequential
		/// painting event</returns>
		protected int RegisterSequentialPainting()
		{
			// Pre-increment, so the first call returns 1.
			return ++registeredSequentialPaintingToken;
		}
		#endregion

		/// <summary>
		/// Draws in stages and records each one in stage, so an exception message says which step
		/// failed. With no data, nothing is drawn and nothing is copied to the screen.
		/// </summary>
		protected override void OnPaint (System.Windows.Forms.PaintEventArgs e) 
		{
			int stage=0;
			try 
			{
				if(data!=null)
				{
					int count;
				
					// The ratio is recomputed on every paint from the parent form's current
					// auto-scale width: 128 gives 1.39, 192 gives 2, and any other value keeps 1.
					// The parent must be a Form for the cast to succeed.
					ratio=1f;
					// 128, 192 && 96
					SizeF scale=((Form)Parent).CurrentAutoScaleDimensions;
					switch((int)scale.Width) 
					{
						case 128:
							ratio=1.39f;
							break;
						case 192:
							ratio=2f;
							break;
					}

					// Every drawing call below goes to g, which is the offscreen bitmap when
					// buffering is on.
					Graphics g=GetPresentationMedium(e.Graphics);

					stage=1;
					// The parent is asked to paint its background onto g with a rectangle placed
					// at the negated Location. This is needed because OnPaintBackground is empty
					// and the fills below cover only the table area.
					PaintEventArgs parentargs=new PaintEventArgs(g,new Rectangle(-Location.X,-Location.Y,Width,Height));
					IPaintControl ip=(IPaintControl)Parent;
					if(ip!=null) 
					{
						ip.InvokePaintBackground(parentargs);
					}
				
					// The title band, then the blue backing for the position and team columns (up to
					// the points column, full height), then the green points column.
					g.FillRectangle(titlebrush,-offset.X,-offset.Y,(int)((columnposgoaldifference+columnwidthgoaldifference)*ratio),(int)(titleheight*ratio));
					g.FillRectangle(titlebrush,-offset.X,-offset.Y,(int)(columnpospts*ratio),(int)((titleheight+(data.Count*rowheight))*ratio));
					g.FillRectangle(pointsbrush,(int)((columnpospts*ratio)-offset.X),(int)((titleheight*ratio)-offset.Y),(int)(columnwidthpts*ratio),(int)((data.Count*rowheight)*ratio));
					stage=2;
					// Separator under the header, spanning the full scaled table width.
					g.DrawLine(linepen,-offset.X,(int)((titleheight*ratio)-offset.Y),(int)((columnposgoaldifference+columnwidthgoaldifference)*ratio-offset.X),(int)((titleheight*ratio)-offset.Y));
					stage=3;
					// These two lines ignore both offsets and mark the fixed position and team
					// columns; the lines after them move with offset.
					g.DrawLine(linepen,(int)((columnposteam*ratio)),0,(int)((columnposteam*ratio)),(int)((titleheight+(data.Count*rowheight))*ratio));
					g.DrawLine(linepen,(int)((columnpospts*ratio)),0,(int)((columnpospts*ratio)),(int)((titleheight+(data.Count*rowheight))*ratio));
					g.DrawLine(linepen,(int)((columnposplayed*ratio-offset.X)),-offset.Y,(int)((columnposplayed*ratio-offset.X)),(int)((titleheight+(data.Count*rowheight))*ratio-offset.Y));
					g.DrawLine(linepen,(int)((columnposwon*ratio-offset.X)),-offset.Y,(int)((columnposwon*ratio-offset.X)),(int)((titleheight+(data.Count*rowheight))*ratio-offset.Y));
					g.DrawLine(linepen,(int)((columnposdrawn*ratio-offset.X)),-offset.Y,(int)((columnposdrawn*ratio-offset.X)),(int)((titleheight+(data.Count*rowheight))*ratio-offset.Y));
					g.DrawLine(linepen,(int)((columnposlost*ratio-offset.X)),-offset.Y,(int)((columnposlost*ratio-offset.X)),(int)((titleheight+(data.Count*rowheight))*ratio-offset.Y));
					g.DrawLine(linepen,(int)((columnposgoalsfor*ratio-offset.X)),-offset.Y,(int)((columnposgoalsfor*ratio-offset.X)),(int)((titleheight+(data.Count*rowheight))*ratio-offset.Y));
					g.DrawLine(linepen,(int)((columnposgoalsagainst*ratio-offset.X)),-offset.Y,(int)((columnposgoalsagainst*ratio-offset.X)),(int)((titleheight+(data.Count*rowheight))*ratio-offset.Y));
					g.DrawLine(linepen,(int)((columnposgoaldifference*ratio-offset.X)),-offset.Y,(int)((columnposgoaldifference*ratio-offset.X)),(int)((titleheight+(data.Count*rowheight))*ratio-offset.Y));
					g.DrawLine(linepen,(int)((columnposgoaldifference+columnwidthgoaldifference)*ratio-offset.X),-offset.Y,(int)((columnposgoaldifference+columnwidthgoaldifference)*ratio-offset.X),(int)((titleheight+(data.Count*rowheight))*ratio-offset.Y));
						
					stage=4;
					// Header labels come from texts ids 1 to 8 for the scrolling columns, each
					// inset 2 px from its column's left line.
					g.DrawString(texts.GetText(1),Font,textbrush,new RectangleF((columnpospts*ratio)+2-offset.X,-offset.Y,(columnwidthpts*ratio)-2,(titleheight*ratio)));
					g.DrawString(texts.GetText(2),Font,textbrush,new RectangleF((columnposplayed*ratio)+2-offset.X,-offset.Y,(columnwidthplayed*ratio)-2,(titleheight*ratio)));
					g.DrawString(texts.GetText(3),Font,textbrush,new RectangleF((columnposwon*ratio)+2-offset.X,-offset.Y,(columnwidthwon*ratio)-2,(titleheight*ratio)));
					g.DrawString(texts.GetText(4),Font,textbrush,new RectangleF((columnposdrawn*ratio)+2-offset.X,-offset.Y,(columnwidthdrawn*ratio)-2,(titleheight*ratio)));
					g.DrawString(texts.GetText(5),Font,textbrush,new RectangleF((columnposlost*ratio)+2-offset.X,-offset.Y,(columnwidthlost*ratio)-2,(titleheight*ratio)));
					g.DrawString(texts.GetText(6),Font,textbrush,new RectangleF((columnposgoalsfor*ratio)+2-offset.X,-offset.Y,(columnwidthgoalsfor*ratio)-2,(titleheight*ratio)));
					g.DrawString(texts.GetText(7),Font,textbrush,new RectangleF((columnposgoalsagainst*ratio)+2-offset.X,-offset.Y,(columnwidthgoalsagainst*ratio)-2,(titleheight*ratio)));
					g.DrawString(texts.GetText(8),Font,textbrush,new RectangleF((columnposgoaldifference*ratio)+2-offset.X,-offset.Y,(columnwidthgoaldifference*ratio)-2,(titleheight*ratio)));
					
					// The position and team headers (ids 9 and 10) are drawn last with no
					// horizontal offset. Their blue cells paint over any numeric columns that
					// scrolled beneath them.
					g.FillRectangle(titlebrush,new Rectangle((int)((columnpospos*ratio)+1),-offset.Y,(int)((columnwidthpos*ratio)-1),(int)(titleheight*ratio)));
					g.DrawString(texts.GetText(9),Font,textbrush,new RectangleF((int)((columnpospos*ratio)+2),(-offset.Y),(int)((columnwidthpos*ratio)-2),(int)(titleheight*ratio)));
					g.FillRectangle(titlebrush,new Rectangle((int)((columnposteam*ratio)+1),-offset.Y,(int)((columnwidthteam*ratio)-1),(int)(titleheight*ratio)));
					g.DrawString(texts.GetText(10),Font,textbrush,new RectangleF((int)((columnposteam*ratio)+2),(-offset.Y),(int)((columnwidthteam*ratio)-2),(int)(titleheight*ratio)));

					stage=5;
					try 
					{
						// Each row's top is (titleheight+index*rowheight)*ratio-offset.Y. At ratio
						// 1 and offset 0, the third row (index 2) starts at 12+24=36.
						if(data!=null)
						{
							count=0;
							foreach(string[] row in data)
							{
								g.DrawString(row[columnpts],Font,textbrush,new RectangleF((columnpospts*ratio)+2-offset.X,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthpts*ratio)-2,(rowheight*ratio)));
								g.DrawString(row[columnplayed],Font,maintextbrush,new RectangleF((columnposplayed*ratio)+2-offset.X,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthplayed*ratio)-2,(rowheight*ratio)));
								g.DrawString(row[columnwon],Font,maintextbrush,new RectangleF((columnposwon*ratio)+2-offset.X,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthwon*ratio)-2,(rowheight*ratio)));
								g.DrawString(row[columndrawn],Font,maintextbrush,new RectangleF((columnposdrawn*ratio)+2-offset.X,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthdrawn*ratio)-2,(rowheight*ratio)));
								g.DrawString(row[columnlost],Font,maintextbrush,new RectangleF((columnposlost*ratio)+2-offset.X,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthlost*ratio)-2,(rowheight*ratio)));
								g.DrawString(row[columngoalsfor],Font,maintextbrush,new RectangleF((columnposgoalsfor*ratio)+2-offset.X,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthgoalsfor*ratio)-2,(rowheight*ratio)));
								g.DrawString(row[columngoalsagainst],Font,maintextbrush,new RectangleF((columnposgoalsagainst*ratio)+2-offset.X,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthgoalsagainst*ratio)-2,(rowheight*ratio)));
								g.DrawString(row[columngoaldifference],Font,maintextbrush,new RectangleF((columnposgoaldifference*ratio)+2-offset.X,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthgoaldifference*ratio)-2,(rowheight*ratio)));

								// The fixed cells are filled 1 px inside their grid lines so the
								// separators stay visible, then their text is drawn without
								// offset.X.
								g.FillRectangle(titlebrush,new Rectangle((int)((columnpospos*ratio)+1),(int)(((titleheight+(count*rowheight))*ratio)-offset.Y+1),(int)((columnwidthpos*ratio)-1),(int)((rowheight*ratio)-1)));
								g.DrawString(row[columnpos],Font,textbrush,new RectangleF((columnpospos*ratio)+2,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthpos*ratio)-2,(rowheight*ratio)));
								g.FillRectangle(titlebrush,new Rectangle((int)((columnposteam*ratio)+1),(int)(((titleheight+(count*rowheight))*ratio)-offset.Y+1),(int)((columnwidthteam*ratio)-1),(int)((rowheight*ratio)-1)));
								g.DrawString(row[columnteam],Font,textbrush,new RectangleF((columnposteam*ratio)+2,((titleheight+(count*rowheight))*ratio)-offset.Y,(columnwidthteam*ratio)-2,(rowheight*ratio)));

								// Incrementing first puts the line on the bottom edge of the row
								// just drawn.
								count++;
								g.DrawLine(linepen,-offset.X,(int)(((titleheight+(count*rowheight))*ratio)-offset.Y),(int)((columnposgoaldifference+columnwidthgoaldifference)*ratio-offset.X),(int)(((titleheight+(count*rowheight))*ratio)-offset.Y));
							}
						}
					} 
					catch(Exception ex) 
					{
						// A row with too few entries stops the loop here; the rows already drawn
						// stay, and the buffer is still presented below.
						MessageBox.Show(stage+"\r"+ex.ToString());
					}

					stage=6;
					// Copies the buffer to the screen; this is reached only when the earlier
					// stages did not throw.
					NotifyPaintingComplete(SequentialPaintingToken,e);
				}
			} 
			catch(Exception ex) 
			{
				MessageBox.Show(stage+"\r\n"+ex.ToString());
			}
		}

		/// <summary>
		/// Left empty so the area is not erased before OnPaint, which paints the background through
		/// the parent instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) 
		{
		}

		/// <summary>
		/// Assigning replaces the whole table and schedules a repaint; the scroll offset keeps its
		/// current value.
		/// </summary>
		public System.Collections.ArrayList Data
		{
			get
			{
				return data;
			}
			set
			{
				data=value;
				Invalidate();
			}
		}

		/// <summary>
		/// Recreates the buffer at the new size before repainting, because DrawDoubleBuffer copies
		/// the bitmap at the bitmap's own size.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (DoubleBufferEnabled)
				UpdateDoubleBuffer();

			Invalidate();
			base.OnResize(e);
		}
	}
}
