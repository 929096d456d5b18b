/*
 * An owner-drawn, scrollable list of matches for a form on a Windows CE device. It imports
 * coredll.dll for stylus positions. AddScores takes the full list, settings and texts.
 * BuildWatchMatches then filters the list to watched teams and competitions, or keeps every match.
 * CalculateHeight measures the total height and picks a starting scroll offset, and OnPaint draws
 * header bands, rows and a scrollbar. CalculateHeight, OnPaint and DetermineMatch walk the layout
 * the same way: each adds a competition header, a date header and a row step for each match, so
 * the three must stay in step. A stylus drag changes scrolloffset, a short tap or Enter raises
 * Clicked, and Up and Down move the selection.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FootballMonitorService;

namespace FootballMonitor
{
	public class CScores : Control
	{
		/// <summary>
		/// The full list from AddScores. watchmatches holds the subset that is laid out and drawn,
		/// in the same order.
		/// </summary>
		private ArrayList matches=new ArrayList();
		private ArrayList watchmatches=new ArrayList();
		private CSettings settings;
		private CTexts texts;
		/// <summary>
		/// When true, BuildWatchMatches keeps every match instead of only the watched ones.
		/// </summary>
		public bool allscores;
		/// <summary>
		/// These flags are read by CalculateHeight, OnPaint and DetermineMatch. totalheight
		/// reflects the values they had at the last CalculateHeight.
		/// </summary>
		public bool drawcompetition=true;
		public bool drawdates=false;
		private Pen competitionpen=new Pen(Color.LightGray);
		private SolidBrush competitionbrush=new SolidBrush(Color.Blue);
		private SolidBrush competitiontextBrush=new SolidBrush(Color.White);
		private SolidBrush liveBrush=new SolidBrush(Color.LightSalmon);
		private SolidBrush tomorrowBrush=new SolidBrush(Color.DarkGray);
		private SolidBrush textColorBrush=new SolidBrush(Color.White);
		private Pen outlinepen=new Pen(Color.Blue);
		private Timer animationTimer;
		/// <summary>
		/// Pixels kept free at the right edge for the scrollbar. Header bands and rows stop short
		/// of it.
		/// </summary>
		private int scrollbarwidth=8;
		private Font headerfont;
		private Image img;
		public delegate void ClickedHandler(CMatch match);
		private ClickedHandler clickedHandler;
		/// <summary>
		/// Raised from OnMouseUp and OnKeyDown with the selected match, and only when its scorelink
		/// is not empty. The Synchronized attribute makes add and remove lock the instance.
		/// </summary>
		public event ClickedHandler Clicked
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				clickedHandler+=value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				clickedHandler-=value;
			}
		}

		/// <summary>
		/// Heights and column positions are in 96 dpi units and are multiplied by the scale taken
		/// from the parent form's CurrentAutoScaleDimensions.
		/// </summary>
		private const int competitionheight=20;
		/// <summary>
		/// Each row advances by this height after scaling plus 8 unscaled pixels. At scale 2 that
		/// is 10*2+8 = 28.
		/// </summary>
		private const int matchheight=10;

		/// <summary>
		/// Columns for time, home team, home score, away team and away score, from left to right.
		/// Each column ends before the next one starts, for example 29+80 = 109, which is less than
		/// 111.
		/// </summary>
		private const int timepos=2;
		private const int timewidth=25;
		private const int htpos=29;
		private const int htwidth=80;
		private const int hspos=111;
		private const int hswidth=15;
		private const int atpos=128;
		private const int atwidth=80;
		private const int aspos=210;
		private const int aswidth=15;

		public CScores()
		{
			// This is the only registration, so the token always equals the latest registered
			// value and every paint counts as complete.
			SequentialPaintingToken = RegisterSequentialPainting();

			animationTimer = new Timer();
			// The tick clears renderLockFlag every 50 ms, which limits drag repaints in
			// OnMouseMove to about 20 a second.
			animationTimer.Enabled = true;
			animationTimer.Interval = 50;
			animationTimer.Tick += new EventHandler(AnimationTick);

			// A bold copy of the control's font, used for header bands.
			headerfont=new System.Drawing.Font(Font.Name,Font.Size,System.Drawing.FontStyle.Bold);
		}

		/// <summary>
		/// The GDI objects and buffers are released on both paths. The timer and the header font
		/// are released only when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			competitionpen.Dispose();
			competitionbrush.Dispose();
			competitiontextBrush.Dispose();
			liveBrush.Dispose();
			tomorrowBrush.Dispose();
			textColorBrush.Dispose();
			outlinepen.Dispose();

			if(img!=null)
			{
				this.img.Dispose();
			}
			if(bufferBitmap!=null)
			{
				bufferBitmap.Dispose();
			}
			if(bufferGraphics!=null)
			{
				bufferGraphics.Dispose();
			}
			if(disposing)
			{
				animationTimer.Dispose();
				headerfont.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Replaces the list, rebuilds watchmatches and totalheight, and then loads the background
		/// image from settings.path and settings.backgroundimage. The parent must already be a
		/// Form, because CalculateHeight casts Parent. scrolloffset is not reset here, but
		/// CalculateHeight may move or clamp it.
		/// </summary>
		public void AddScores(ArrayList matches,CSettings settings,CTexts texts)
		{
			// Cleared because the old selection belongs to the list being replaced.
			selected=null;

			this.matches=matches;
			this.settings=settings;
			this.textColorBrush.Color=this.settings.forecolor;
			this.texts=texts;

			BuildWatchMatches();
			CalculateHeight();

			img=new System.Drawing.Bitmap(Path.Combine(settings.path,settings.backgroundimage));

			Invalidate();
		}

		/// <summary>
		/// Walks watchmatches with the same step sizes as OnPaint, starting at 3, to get
		/// totalheight. For example, at scale 1 with competition headers, one competition and two
		/// matches, the total is 3+20+18+18 = 59. With drawdates on, scrolloffset becomes minus the
		/// y of the last date header dated today or earlier.
		/// </summary>
		private void CalculateHeight()
		{
			CMatch previous=null;
			int ypos=3;
			float scale=1.0f;
			int ch,mh;

			SizeF current = ((Form)base.Parent).CurrentAutoScaleDimensions;

            // Only widths of 128 and 192 change the scale. Any other width keeps 1. Width 192
            // gives headers of 40 pixels and rows of 20 plus 8.
            switch ((int)current.Width)
            {
                case 128:
					scale=1.39f;
                    break;
                case 192: 
 					scale=2;
                    break;
            }

			ch=(int)(competitionheight*scale);
			mh=(int)(matchheight*scale);

			foreach(CMatch match in watchmatches)
			{
				if(drawcompetition)
				{
					if(previous==null || previous.competition!=match.competition)
					{		
						ypos+=ch;
					}
				}
				if(drawdates)
				{
					if(previous==null || previous.date!=match.date)
					{
						if(match.date<=DateTime.Now.Date)
						{
							scrolloffset=-ypos;
						}
						ypos+=ch;
					}
				}
				ypos+=mh+8;

				previous=match;
			}
			totalheight=ypos;
			// A shorter list, or today's header near the end, keeps the offset within
			// [Height - totalheight, 0].
			if(scrolloffset<-totalheight+Height)
			{
				// For example, totalheight 500 with Height 300 clamps -450 to -200. A totalheight
				// of 200 gives Min(0, 100), which is 0.
				scrolloffset=Math.Min(0,-totalheight+Height);
			}
		}


		/// <summary>
		/// Keeps the order of matches. WatchThisMatch is not called when allscores is true.
		/// </summary>
		private void BuildWatchMatches()
		{
			watchmatches.Clear();
			foreach(CMatch match in matches)
			{
				if(allscores || WatchThisMatch(match))
				{
					watchmatches.Add(match);
				}
			}
		}

		#region "Double Buffer"

		/// <summary>
		/// Off unless a caller sets DoubleBufferEnabled. While it is off, OnPaint draws straight
		/// onto the control's Graphics.
		/// </summary>
		bool doubleBufferEnabled = false;
		public bool DoubleBufferEnabled
		{
			get { return doubleBufferEnabled; }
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


		Graphics bufferGraphics = null;
		Bitmap bufferBitmap = null;

		private void DisposeDoubleBuffer()
		{
			if(bufferGraphics!=null)
			{
				bufferGraphics.Dispose();
				bufferGraphics = null;
			}

			if(bufferBitmap!=null)
			{
				bufferBitmap.Dispose();
				bufferBitmap = null;
			}
		}

		private void UpdateDoubleBuffer()
		{
			DisposeDoubleBuffer();
		
			// Sized to the client area at this moment. OnResize rebuilds the buffer when the size
			// changes.
			bufferBitmap = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
			bufferGraphics = System.Drawing.Graphics.FromImage(bufferBitmap);
		}

        /// <summary>
        /// Protected accessor to our current double buffer
        /// </summary>
        protected Graphics DoubleBuffer
        {
            get { return bufferGraphics; }
        }


        /// <summary>
        /// If the sequential painting is complete, it will Draw the double 
        /// buffered image as configured in DrawDoubleBuffer. If it is not 
        /// yet complete, this method will do nothing.
        /// 
        /// This method depends upon a previous call to RegisterSequentialPainting and
        /// the resulting sequentialPaintingToken.
        /// </summary>
        /// <param name="sequentialPaintingToken">sequentialPaintingToken returned by RegisterSequentialPainting.</param>
        /// <param name="args">PaintEventArgs passed to the overridden OnPaint</param>
        protected void NotifyPaintingComplete(int sequentialPaintingToken, PaintEventArgs args)
        {
            if (IsSequentialPaintingComplete(sequentialPaintingToken) && DoubleBufferEnabled)
            {
                DrawDoubleBuffer(args.Graphics);
            }
        }


        /// <summary>
        /// Draws the double buffered image to the control surface.
        /// This drawing code needed to be broken off from
        /// NotifyPaintingComplete to work with compact framework.
        /// </summary>
        protected void DrawDoubleBuffer(Graphics controlGraphics)
        {
            if (DoubleBufferEnabled)
            {
                controlGraphics.DrawImage(bufferBitmap, 0, 0);
            }
            else
            {
                throw new InvalidOperationException("A call to this method is only valid when the DoubleBufferEnabled property is set to true.");
            }
        }


        int registeredSequentialPaintingToken;
        readonly int SequentialPaintingToken = int.MinValue;

        /// <summary>
        /// Registers a painting operation and returns a token. At the end
        /// of the overridden OnPaint implementation, the token should be passed 
        /// to NotifyPaintingComplete. That will notify the paint lock subsystem that
        /// the painting operation is complete and it will double buffer the draw
        /// to the display if all registered paint operations finished.
        /// 
		/// This helps address issues on the compact framework where you get 
		/// serial paint events in a window for example.
        /// </summary>
        /// <returns>a sequential painting token</returns>
        protected int RegisterSequentialPainting()
        {
            // Pre-increment, so the first token handed out is 1.
            return registeredSequentialPaintingToken += 1;
        }


        /// <summary>
        /// Checks to see if the sequential painting operation is the 
        /// latest one registered
        /// </summary>
        /// <param name="sequentialPaintingToken">sequentialPaintingToken to check for completeness</param>
        /// <returns>(bool) true if the sequential painting operation was the latest one registered. (meaning painting is complete)</returns>
        protected bool IsSequentialPaintingComplete(int sequentialPaintingToken)
        {
            return registeredSequentialPaintingToken == sequentialPaintingToken;
        }


        /// <summary>
        /// Gets a graphics interface for presenting to the control surface.
        /// If DoubleBufferEnabled it will return our current bufferGraphics
        /// which can be used to draw in memory for that buffered image
        /// on screen.
        /// 
        /// Otherwise it returns the controlGraphics passed into the
        /// OnPaint (see PaintEventArgs)
        /// </summary>
        /// <param name="controlGraphics">PaintEventArgs presented to overridden OnPaint</param>
        /// <returns>controlGraphics, or our buffer graphics</returns>
        protected Graphics GetPresentationMedium(Graphics controlGraphics)
        {
            if (DoubleBufferEnabled)
            {
                // Creates the buffer here if it is not yet built or has been freed.
                if (DoubleBuffer == null)
                    UpdateDoubleBuffer();

                return DoubleBuffer;
            }
            return controlGraphics;
        }

        #endregion

		/// <summary>
		/// Draws in layout order from 3 + scrolloffset. Items outside the control are not drawn but
		/// still advance ypos, and the loop stops once a band starts below Height. With no watched
		/// matches and competitions shown, it draws a single band holding text 75 from texts. The
		/// scrollbar is drawn last, and then NotifyPaintingComplete copies the buffer to the screen
		/// when double buffering is on.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics backBuffer = GetPresentationMedium(e.Graphics);

			float scale=1.0f;
			int ch,mh;
            SizeF current = ((Form)base.Parent).CurrentAutoScaleDimensions;

            switch ((int)current.Width)
            {
                case 128:
					scale=1.39f;
                    break;
                case 192: 
 					scale=2;
                    break;
            }

			ch=(int)(competitionheight*scale);
			mh=(int)(matchheight*scale);

			int timePixPos=(int)(timepos*scale);
			int timePixwidth=(int)(timewidth*scale);
			int htPixpos=(int)(htpos*scale);
			int htPixwidth=(int)(htwidth*scale);
			int hsPixpos=(int)(hspos*scale);
			int hsPixwidth=(int)(hswidth*scale);
			int atPixpos=(int)(atpos*scale);
			int atPixwidth=(int)(atwidth*scale);
			int asPixpos=(int)(aspos*scale);
			int asPixwidth=(int)(aswidth*scale);


			// OnPaintBackground does nothing, so this clear and the background image are what
			// erase the previous frame.
			backBuffer.Clear(Color.Transparent);
			// The image is offset by the control's Left and Top so that its origin sits at the
			// parent's top-left corner. It is drawn at half its pixel size times scale, so a
			// 480-pixel-wide image at scale 2 covers 480 pixels.
			backBuffer.DrawImage(img,new Rectangle(-Left,-Top,(int)(img.Width*scale/2),(int)(img.Height*scale/2)),new Rectangle(0,0,img.Width,img.Height),GraphicsUnit.Pixel);

			CMatch previous=null;
			int ypos=3+scrolloffset;
			Font h=null;
			//drawing all our matches on the screen
			if(watchmatches.Count>0)
			{
				foreach(CMatch match in watchmatches)
				{
					// ypos-2 is the top of the next band. Once it passes Height, nothing later can
					// be visible.
					if(ypos-2>Height)
					{
						break;
					}

					h=headerfont;

					if(drawcompetition)
					{
						if(previous==null || previous.competition!=match.competition)
						{		
							// The band is drawn only when its top or bottom edge lies inside the
							// control. Either way, ypos advances by the header height.
							if((ypos-2>0 && ypos-2<Height) || (ypos-2+ch>0 && ypos-2+ch<Height))
							{
								// Shrinks the font one point at a time until the competition name
								// is narrower than the width left of the scrollbar.
								while(true)
								{
									SizeF size=backBuffer.MeasureString(match.competition,h);
									if(size.Width<Width-scrollbarwidth)
									{
										break;
									}
									h=new Font(h.Name,h.Size-1,h.Style);
								}

								// Two ellipses at the ends and a rectangle between them form a
								// rounded band. The text is centred left of the scrollbar: Width
								// 240, a bar of 8 and text 100 wide give x = 66.
								backBuffer.FillEllipse(competitionbrush,0,ypos-2,ch,ch-2);
								backBuffer.FillEllipse(competitionbrush,Width-scrollbarwidth-(ch)-2,ypos-2,ch,ch-2);
								backBuffer.FillRectangle(competitionbrush,new Rectangle(ch/2,ypos-2,Width-scrollbarwidth-ch-1,ch));

								SizeF csize=backBuffer.MeasureString(match.competition,h);
								int x=(int)(Width-scrollbarwidth-csize.Width)/2;
								backBuffer.DrawString(match.competition,h,competitiontextBrush,new Rectangle(x,ypos,(int)csize.Width,ch));
							}
							ypos+=ch;
						}
					}

					if(drawdates)
					{
						if(previous==null || previous.date!=match.date)
						{
							if((ypos-2>0 && ypos-2<Height) || (ypos-2+ch>0 && ypos-2+ch<Height))
							{
								SizeF csize=backBuffer.MeasureString(match.date.ToLongDateString(),headerfont);

								backBuffer.FillEllipse(competitionbrush,0,ypos-2,ch,ch-2);
								backBuffer.FillEllipse(competitionbrush,Width-scrollbarwidth-(ch)-2,ypos-2,ch,ch-2);
								backBuffer.FillRectangle(competitionbrush,new Rectangle(ch/2,ypos-2,Width-scrollbarwidth-ch-1,ch));

								int x=(int)(Width-scrollbarwidth-csize.Width)/2;
								backBuffer.DrawString(match.date.ToLongDateString(),headerfont,competitiontextBrush,new Rectangle(x,ypos,(int)(csize.Width),ch));
							}
							ypos+=ch;
						}
					}

					// The row is drawn only when its top or bottom edge is inside the control.
					if((ypos-3>0 && ypos-3<Height) || (ypos-3+mh+7>0 && ypos-3+mh+7<Height))
					{
						if(match.live)
						{
							// When a match is both live and tomorrow, the tomorrow fill is drawn
							// last and covers the live tint.
							backBuffer.FillRectangle(liveBrush,0,ypos-2,Width-scrollbarwidth,mh+7);
						}

						if(match.tomorrow)
						{
							backBuffer.FillRectangle(tomorrowBrush,0,ypos-2,Width-scrollbarwidth,mh+7);
						}


						// The selected row gets a one-pixel outline inside its band.
						if(selected==match)
						{
							backBuffer.DrawRectangle(outlinepen,0,ypos-2,Width-scrollbarwidth-1,mh+6);
						}

						Font f;
						if(match.postponed)
						{
							// Postponed matches are struck through, with a Font made for the row
							// and disposed once it is drawn.
							f=new System.Drawing.Font(Font.Name,Font.Size,System.Drawing.FontStyle.Strikeout);
						}
						else
						{
							f=Font;
						}

						if(match.live)
						{
							backBuffer.DrawString(match.time,f,textColorBrush,new Rectangle(timePixPos,ypos-1,timePixwidth,mh+2));
						}
						else
						{
							backBuffer.DrawString(match.originaltime,f,textColorBrush,new Rectangle(timePixPos,ypos-1,timePixwidth,mh+2));
						}
						backBuffer.DrawString(match.hometeam,f,textColorBrush,new Rectangle(htPixpos,ypos-1,htPixwidth,mh+2));
						// -1 from parsing means no score, so the score cell stays blank.
						if(match.homescore!=-1)
						{
							backBuffer.DrawString(match.homescore.ToString(),f,textColorBrush,new Rectangle(hsPixpos,ypos-1,hsPixwidth,mh+2));
						}
						backBuffer.DrawString(match.awayteam,f,textColorBrush,new Rectangle(atPixpos,ypos-1,atPixwidth,mh+2));
						if(match.awayscore!=-1)
						{
							backBuffer.DrawString(match.awayscore.ToString(),f,textColorBrush,new Rectangle(asPixpos,ypos-1,asPixwidth,mh+2));
						}
						// Disposes only the strikeout font made above, because the control's own
						// Font stays in use.
						if(f!=Font)
						{
							f.Dispose();
						}
						ypos+=mh+8;

						// A separator under the row, inset by half a header height at each end.
						backBuffer.DrawLine(competitionpen,ch/2,ypos-3,Width-scrollbarwidth-ch/2,ypos-3);	
					}
					else
					{
						// Rows that are not drawn still advance ypos, so later rows land where
						// CalculateHeight and DetermineMatch expect them.
						ypos+=mh+8;
					}

					previous=match;
				}
			}
			else if(drawcompetition)
			{
				h=headerfont;

				while(true)
				{
					SizeF size=backBuffer.MeasureString(texts.GetText(75),h);
					if(size.Width<=Width)
					{
						break;
					}
					h=new Font(h.Name,h.Size-1,h.Style);
				}

				backBuffer.FillEllipse(competitionbrush,0,ypos-2,ch,ch-2);
				backBuffer.FillEllipse(competitionbrush,Width-scrollbarwidth-(ch)-2,ypos-2,ch,ch-2);
				backBuffer.FillRectangle(competitionbrush,new Rectangle(ch/2,ypos-2,Width-scrollbarwidth-ch-1,ch));

				SizeF csize=backBuffer.MeasureString(texts.GetText(75),h);
				int x=(int)(Width-scrollbarwidth-csize.Width)/2;

				backBuffer.DrawString(texts.GetText(75),h,competitiontextBrush,new Rectangle(x,ypos,(int)csize.Width,ch));
			}

			float knobsize;
			float proportion;
			int ypixpos;
			// The scrollbar is drawn only when the list is taller than the control. The knob's
			// height is proportional to the visible share, with a minimum of 5. Its position
			// follows scrolloffset between 0 and Height - totalheight. For example, Height 300,
			// totalheight 600 and offset -150 give a knob of 149, a proportion of 0.5 and a top of
			// 1+(int)(0.5*150) = 76.
			if(totalheight>Height)
			{
				knobsize=Math.Max((Height-2)*(Convert.ToSingle(Height)/Convert.ToSingle(totalheight)),5);
				proportion=Math.Abs(scrolloffset)/(Convert.ToSingle(totalheight)-Convert.ToSingle(Height));
				ypixpos=1+(int)(proportion*(Height-1-knobsize));

				Rectangle rec=new Rectangle(Width-scrollbarwidth,0,scrollbarwidth,Height);
				SolidBrush sb=new SolidBrush(System.Drawing.Color.LightGray);
				backBuffer.FillRectangle(sb,rec);
				rec=new Rectangle(Width-(scrollbarwidth-1),ypixpos,scrollbarwidth-2,(int)knobsize);
				SolidBrush sb2=new SolidBrush(System.Drawing.Color.DarkGray);
				backBuffer.FillRectangle(sb2,rec);
				sb.Dispose();
				sb2.Dispose();
			}

			// Passes the token registered in the constructor. With double buffering on, this
			// copies the buffer to the screen.
			NotifyPaintingComplete(SequentialPaintingToken, e);
		}

		/// <summary>
		/// Left empty so the control is not erased before OnPaint, which repaints the whole surface
		/// itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Returns true when either team matches a watched team or the competition matches a
		/// watched competition. Both sides are trimmed and upper-cased, so " home fc" equals "HOME
		/// FC". An exception is shown and gives false.
		/// </summary>
		private bool WatchThisMatch(CMatch mat)
		{
			try
			{
				foreach(string team in settings.watchteams)
				{
					if(mat.hometeam.Trim().ToUpper()==team.Trim().ToUpper() || mat.awayteam.Trim().ToUpper()==team.Trim().ToUpper())
					{
						return true;
					}
				}
				foreach(string competition in settings.watchcompetitions)
				{
					if(mat.competition.Trim().ToUpper()==competition.Trim().ToUpper())
					{
						return true;
					}
				}
			}
			catch(Exception e) 
			{
				MessageBox.Show("WatchThisMatch - "+e.ToString());
			}
			return false;
		}

		/// <summary>
		/// Resets the list to the top before CalculateHeight, which may then move it to today's
		/// date header when dates are drawn.
		/// </summary>
		public void ShowAllScores(bool all)
		{
			allscores=all;
			BuildWatchMatches();
			scrolloffset=0;
			CalculateHeight();
			Invalidate(); 
		}

		/// <summary>
		/// Maps a y coordinate to a match by repeating the layout walk. A point on a header, or
		/// below the last row, gives null. The ranges include both ends, so a y on a boundary goes
		/// to the earlier item; at scale 1, a row at ypos 23 covers 23 to 41.
		/// </summary>
		private CMatch DetermineMatch(int posy)
		{
			float scale=1.0f;
			int ch,mh;

			SizeF current = ((Form)base.Parent).CurrentAutoScaleDimensions;

			switch((int)current.Width)
			{
				case 128:
					scale=1.39f;
					break;
				case 192: 
					scale=2;
					break;
			}

			ch=(int)(competitionheight*scale);
			mh=(int)(matchheight*scale);

			try
			{
				CMatch previous=null;
				int ypos=3+scrolloffset;
				foreach(CMatch match in watchmatches)
				{
					if(drawcompetition)
					{
						if(previous==null || previous.competition!=match.competition)
						{		
							if(posy>=ypos && posy<=ypos+ch)
							{
								return null;
							}
							ypos+=ch;
						}
					}

					if(drawdates)
					{
						if(previous==null || previous.date!=match.date)
						{
							if(posy>=ypos && posy<=ypos+ch)
							{
								return null;
							}
							ypos+=ch;
						}
					}

					if(posy>=ypos && posy<=ypos+mh+8)
					{
						return match;
					}
					ypos+=mh+8;

					previous=match;
				}
			}
			catch(Exception e)
			{
				MessageBox.Show(e.ToString());
			}
			return null;
		}	

		/// <summary>
		/// The stylus y and the scroll offset captured at pen-down. A drag sets the offset to
		/// starty minus the movement.
		/// </summary>
		private int y;
		private int starty;
		private bool mousedown=false;
		private int totalheight;
		/// <summary>
		/// Zero or negative: how many pixels the list is scrolled up. Dragging keeps it within
		/// Height - totalheight and 0.
		/// </summary>
		private int scrolloffset=0;
		/// <summary>
		/// Set on a mouse move and cleared by the timer, so at most one drag repaint happens per
		/// tick.
		/// </summary>
		private bool renderLockFlag;
		private CMatch selected;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			mousedown=true;
			// Only differences between these readings are used, so the origin of GetMousePosition
			// does not matter.
			y=GetMousePosition().Y;
			starty=scrolloffset;
		}

		/// <summary>
		/// Ends a drag by clamping the new offset. For example, with Height 300 and totalheight
		/// 600, starty -100 moved up by 250 gives -350, clamped to -300. A movement of less than 5
		/// pixels also counts as a tap on the row under e.Y. step records how far the method got
		/// and is shown with any exception.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			int step=0;
			bool redraw=false;
			int my=GetMousePosition().Y;
			int diffy=y-my;

			try
			{
				step++;
				if(mousedown && totalheight>Height)
				{
					step++;
					int proposedoffset=starty-diffy;
					if(proposedoffset>0)
					{
						proposedoffset=0;
					}
					if(proposedoffset<-totalheight+Height)
					{
						proposedoffset=-totalheight+Height;
					}

					step++;
					scrolloffset=proposedoffset;

					redraw=true;	
					step++;
				}
				mousedown=false;

				//if they haven't moved then count as select
				if(Math.Abs(diffy)<5)
				{
					step++;
					// DetermineMatch is called again for the assignment. Its null for headers and
					// empty space clears the selection.
					if(selected!=DetermineMatch(e.Y))
					{
						step++;
						selected=DetermineMatch(e.Y);
						redraw=true;
					}
					step++;
					if(selected!=null && selected.scorelink!="")
					{
						// Invalidates before calling the handler, so the new highlight is queued
						// even if the handler opens another view.
						Invalidate();
						clickedHandler(selected);
					}
					step++;
				}

				if(redraw)
				{
					Invalidate();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(step.ToString()+" - "+ex.ToString());
			}
		}


		protected override void OnMouseMove(MouseEventArgs e)
		{
			// The flag is set on any move, and a drag repaint waits until the timer clears it.
			if(!renderLockFlag)
			{
				renderLockFlag = true;
				if(mousedown && totalheight>Height)
				{
					int proposedoffset=starty-(y-GetMousePosition().Y);
					if(proposedoffset>0)
					{
						proposedoffset=0;
					}
					if(proposedoffset<-totalheight+Height)
					{
						proposedoffset=-totalheight+Height;
					}
					scrolloffset=proposedoffset;
					Invalidate();
				}
			}
		}


		/// <summary>
		/// Fetches up to 3 buffered stylus points through GetMouseMovePoints and returns the first
		/// one, divided by 4. If the call fails, it returns (0,0).
		/// </summary>
		private Point GetMousePosition()
		{
			Point point = new Point(0,0);
			POINT[] prgpt = new POINT[3];
			uint result = 0;
			uint strucsize = (uint)prgpt.Length;

			if (GetMouseMovePoints(prgpt, strucsize, ref result))
			{
				point.X = prgpt[0].x / 4;
				point.Y = prgpt[0].y / 4;
			}

			return point;
		}

		/// <summary>
		/// Two ints in a row, matching the native point layout that the import fills.
		/// </summary>
		public struct POINT
		{
			public int x;
			public int y;
		}

        [DllImport("coredll.dll")]
		public static extern bool GetMouseMovePoints(POINT[] pptBuf, uint nBufPoints, ref uint pnPointsRetrieved);


		private void AnimationTick(object sender, EventArgs e)
		{
			renderLockFlag = false;
		}

		/// <summary>
		/// Up and Down move the selection through watchmatches and need a current selection to move
		/// from. Enter raises Clicked under the same scorelink rule as a tap. Right does nothing.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			CMatch m=null;
			switch(e.KeyCode)
			{
				case Keys.Up:
					m=GetPrevious(selected);
					break;
				case Keys.Down:
					m=GetNext(selected);
					break;
				case Keys.Enter:
					if(selected!=null && selected.scorelink!="")
					{
						clickedHandler(selected);
					}
					break;
				case Keys.Right:
					break;
			}

			if(m!=null)
			{
				selected=m;
				Invalidate();
			}

			base.OnKeyDown (e);
		}

		/// <summary>
		/// Scans from the end and compares entries by reference. The entry visited right after the
		/// match is the one before it in the list. Returns null for the first entry or for a match
		/// that is not present.
		/// </summary>
		private CMatch GetPrevious(CMatch match)
		{
			bool found=false;

			for(int i=watchmatches.Count-1;i>=0;i--)
			{
				if(found)
				{
					return (CMatch)watchmatches[i];
				}

				if(watchmatches[i]==match)
				{
					found=true;
				}
			}

			return null;
		}

		/// <summary>
		/// Same as GetPrevious but scans forwards, so it returns null for the last entry.
		/// </summary>
		private CMatch GetNext(CMatch match)
		{
			bool found=false;

			for(int i=0;i<watchmatches.Count;i++)
			{
				if(found)
				{
					return (CMatch)watchmatches[i];
				}

				if(watchmatches[i]==match)
				{
					found=true;
				}
			}

			return null;
		}

		protected override void OnResize(EventArgs e)
		{
			// Rebuilds the buffer at the new size before the repaint, so the buffer's bitmap
			// always matches the client area.
			if (DoubleBufferEnabled)
				UpdateDoubleBuffer();

			Invalidate();
			base.OnResize (e);
		}
	}
}
