/*
 * A Button subclass that fills its whole area with BackColor and can send all drawing through an
 * off-screen bitmap. When double buffering is turned on, a bitmap the size of the client area and
 * its Graphics are created. OnPaint and the base button painting then draw into that bitmap, which
 * is copied onto the control in one step. Each paint pass ends only when the token OnPaint passes
 * matches the registered token, which is zero here, the same as the constant OnPaint uses.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace FootballMonitor
{
    public class myButton : Button
    {
        /// <summary>
        /// Passed by OnPaint and compared with registeredSequentialPaintingToken; both are zero, so
        /// OnPaint's pass always counts as complete.
        /// </summary>
        private const int SequentialPaintingToken = 0;

        protected Graphics DoubleBuffer
        {
            get { return bufferGraphics; }
        }

        protected bool DoubleBufferEnabled
        {
            get { return doubleBufferEnabled; }
            // Acts only on a real change, so setting the same value neither rebuilds nor frees the
            // buffer.
            set
            {
                if (doubleBufferEnabled != value)
                {
                    doubleBufferEnabled = value;
                    if (doubleBufferEnabled)
                    {
                        UpdateDoubleBuffer();
                    }
                    else
                    {
                        DisposeDoubleBuffer();
                    }
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // With buffering on, this fill lands in the bitmap and reaches the screen only when
            // NotifyPaintingComplete copies it.
            Graphics graphics = GetPresentationMedium(e.Graphics);
            SolidBrush brush = new SolidBrush(BackColor);
            graphics.FillRectangle(brush, 0, 0, Width, Height);
            brush.Dispose();

            // Must follow the fill, so the base button is drawn over the background rather than
            // under it.
            NotifyPaintingComplete(SequentialPaintingToken, e);
        }

        protected Graphics GetPresentationMedium(Graphics controlGraphics)
        {
            // If double buffering is enabled,
            // draw into the graphics of the backbuffer bitmap
            if (DoubleBufferEnabled)
            {
                return DoubleBuffer;
            }

            // no double buffering is enabled,
            // draw in the _current controls graphics
            return controlGraphics;
        }

        ///<summary>
        /// Destroys the double buffer resources
        ///</summary>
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

        protected void NotifyPaintingComplete(int sequentialPaintingToken, PaintEventArgs args)
        {
            // If the tokens differ, neither the base paint nor the copy runs for this call.
            if (IsSequentialPaintingComplete(sequentialPaintingToken))
            {
                RaisePaintEvent(args);
                if (DoubleBufferEnabled)
                {
                    // Copies after RaisePaintEvent so the base button drawing is part of the
                    // image.
                    DrawDoubleBuffer(args.Graphics);
                }
            }
        }

        protected void DrawDoubleBuffer(Graphics controlGraphics)
        {
            if (DoubleBufferEnabled)
            {
                // The bitmap keeps the size it had when buffering was enabled, so a later resize
                // is not reflected here.
                controlGraphics.DrawImage(bufferBitmap, 0, 0);
            }
            else
            {
                throw
                    new InvalidOperationException("A call to this method is only valid when the " + "DoubleBufferEnabled property is set to true.");
            }
        }

        protected bool IsSequentialPaintingComplete(int sequentialPaintingToken)
        {
            return registeredSequentialPaintingToken == sequentialPaintingToken;
        }

        protected void RaisePaintEvent(PaintEventArgs args)
        {
            PaintEventArgs usedArgs;

            // If double buffering is enabled, we need to provide
            // the doublebuffer graphics instead of the one 
            // provided with the event.
            if (DoubleBufferEnabled)
            {
                // Keeps the original clip rectangle but swaps the drawing surface for the bitmap's
                // Graphics.
                usedArgs = new PaintEventArgs(DoubleBuffer, args.ClipRectangle);
            }
            else
            {
                // there was no doublebuffer provided,
                // use the arguments from the event
                usedArgs = args;
            }

            base.OnPaint(usedArgs);
        }

        ///<summary>
        /// Creates the double buffer resources in the size of the client area
        ///</summary>
        private void UpdateDoubleBuffer()
        {
            // Frees any earlier buffer first; a client area with zero width or height makes the
            // Bitmap constructor throw ArgumentException.
            DisposeDoubleBuffer();

            bufferBitmap =
                new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
            bufferGraphics = Graphics.FromImage(bufferBitmap);
        }

        private Graphics bufferGraphics = null;
        private bool doubleBufferEnabled = false;
        private Bitmap bufferBitmap = null;
        /// <summary>
        /// Nothing here assigns it, so it stays zero.
        /// </summary>
        private int registeredSequentialPaintingToken = 0;		

        public myButton()
        {
        }
    }
}
