/*
 * Shows one match's team names, score and goal scorers by fetching a page and pulling fields out
 * of its HTML by fixed string markers. The constructor loads straight away and the Refresh menu
 * item runs the same load again. OpenStream reads a local file when the url names an existing file
 * and otherwise makes an HTTP request; ProcessDetailsData then fills the labels. While this form
 * is open the parent form is hidden, and it is shown again on closing. Errors are reported in
 * message boxes instead of being thrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace FootballMonitor
{
	/// <summary>
	/// Summary description for frmDetails.
	/// </summary>
	public class frmDetails : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblHomeTeam;
		private System.Windows.Forms.Label lblAwayTeam;
		private System.Windows.Forms.Label lblAwayScore;
		private System.Windows.Forms.Label lblHomeScore;
		private System.Windows.Forms.Label lblHomeDetails;
		private System.Windows.Forms.Label lblAwayDetails;
		/// <summary>
		/// Parent form, hidden on Load and shown again on Closing.
		/// </summary>
		private System.Windows.Forms.Form upwindow;
		private string path;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.MenuItem MI_Refresh;
		/// <summary>
		/// Page address or local file path that every load and refresh reads.
		/// </summary>
		private string url;

		public frmDetails(System.Windows.Forms.Form upwindow, string deturl)
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			this.upwindow = upwindow;
			path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase); 
			url = deturl;

			LoadWebsiteData();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblHomeTeam = new System.Windows.Forms.Label();
			this.lblAwayTeam = new System.Windows.Forms.Label();
			this.lblAwayScore = new System.Windows.Forms.Label();
			this.lblHomeScore = new System.Windows.Forms.Label();
			this.lblHomeDetails = new System.Windows.Forms.Label();
			this.lblAwayDetails = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.panel1 = new System.Windows.Forms.Panel();
			this.MI_Refresh = new System.Windows.Forms.MenuItem();
			
			// lblHomeTeam
			this.lblHomeTeam.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblHomeTeam.ForeColor = System.Drawing.Color.White;
			this.lblHomeTeam.Location = new System.Drawing.Point(8, 8);
			this.lblHomeTeam.Size = new System.Drawing.Size(88, 20);
			// lblAwayTeam
			this.lblAwayTeam.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblAwayTeam.ForeColor = System.Drawing.Color.White;
			this.lblAwayTeam.Location = new System.Drawing.Point(120, 8);
			this.lblAwayTeam.Size = new System.Drawing.Size(88, 20);
			// lblAwayScore
			this.lblAwayScore.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblAwayScore.ForeColor = System.Drawing.Color.White;
			this.lblAwayScore.Location = new System.Drawing.Point(208, 8);
			this.lblAwayScore.Size = new System.Drawing.Size(24, 20);
			// lblHomeScore
			this.lblHomeScore.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblHomeScore.ForeColor = System.Drawing.Color.White;
			this.lblHomeScore.Location = new System.Drawing.Point(96, 8);
			this.lblHomeScore.Size = new System.Drawing.Size(24, 20);
			// lblHomeDetails
			this.lblHomeDetails.Location = new System.Drawing.Point(8, 40);
			this.lblHomeDetails.Size = new System.Drawing.Size(112, 224);
			// lblAwayDetails
			this.lblAwayDetails.Location = new System.Drawing.Point(120, 40);
			this.lblAwayDetails.Size = new System.Drawing.Size(112, 224);
			// mainMenu1
			this.mainMenu1.MenuItems.Add(this.MI_Refresh);
			// panel1
			this.panel1.BackColor = System.Drawing.Color.DarkGray;
			this.panel1.Controls.Add(this.lblHomeScore);
			this.panel1.Controls.Add(this.lblHomeTeam);
			this.panel1.Controls.Add(this.lblAwayTeam);
			this.panel1.Controls.Add(this.lblAwayScore);
			this.panel1.Size = new System.Drawing.Size(240, 40);
			// MI_Refresh
			this.MI_Refresh.Text = "Refresh";
			this.MI_Refresh.Click += new System.EventHandler(this.MI_Refresh_Click);
			// frmDetails
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.lblHomeDetails);
			this.Controls.Add(this.lblAwayDetails);
			this.Menu = this.mainMenu1;
			this.Text = "Details";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmDetails_Closing);
			this.Load += new System.EventHandler(this.frmDetails_Load);

		}
		#endregion

		private void LoadWebsiteData()
		{
			try
			{
				// Open data
				string data = OpenStream(url);
			
				// If no data is returned from SportStats then return
				if (data != null) 
				{
					ProcessDetailsData(data);
				} 
			}
			catch (Exception ex)
			{
				MessageBox.Show("LoadWebsiteData - " + ex.ToString());
			}
		}

		private void ProcessDetailsData(string data)
		{
			try
			{
				// Clear screen
				lblHomeDetails.Text = "";
				// Cleared first so a refresh does not add to the old goal lists. If parsing throws
				// partway through, the lines added so far stay on screen.
				lblAwayDetails.Text = "";

				// Store teamnames
				int start = data.IndexOf("<h3>") + 4;
				int end = data.IndexOf("</h3>", start);
				int dash = data.IndexOf("-", start);
				// Team names come from the first h3 and are split at its first dash, so
				// "<h3>Rovers - United</h3>" gives "Rovers" and "United".
				string hometeam = data.Substring(start, dash - start).Trim();
				string awayteam = data.Substring(dash + 1, end - dash - 1).Trim();

				// Store and Display Score
				start = data.IndexOf("<strong>", end) + 8;
				end = data.IndexOf("</strong>", start);
				dash = data.IndexOf(":", start);
				// The score is split at the colon inside the next strong tag, so
				// "<strong>2:1</strong>" gives home "2" and away "1".
				string homescore = data.Substring(start, dash - start);
				string awayscore = data.Substring(dash + 1, end - dash - 1);
				
				lblHomeTeam.Text = hometeam;
				lblAwayTeam.Text = awayteam;
				lblHomeScore.Text = homescore;
				lblAwayScore.Text = awayscore;
				
				// Past Event Details
				start = data.IndexOf("<h4>", end);

				while (true) // Have to exit loop from inside
				{
					// Termination check(s)
					dash = data.IndexOf("</div></div>", start); // This is the end of the html contents
					// 17 is the 16-character marker plus one more character. If the marker is
					// missing, IndexOf returns -1 and end becomes 16, which is the stop test
					// below.
					end = data.IndexOf("class=\"time-box\"", start) + 17;
					if (dash == start || end == 16) // There are no past event details, bug fix
						break;
					
					// Store Time
					start = data.IndexOf("</div>", end);
					string time = data.Substring(end, start - end);
					
					// Store Details of Action
					start = data.IndexOf("<span class=\"", start) + 13;
					end = data.IndexOf("\"", start);
					string action = data.Substring(start, end - start);

					// Store Name
					start = data.IndexOf("</div>", end) + 6;
					end = data.IndexOf("<br />", start);
					string name = data.Substring(start, end - start);

					// Store teamname from [Blackburn]
					int bracketstart = name.IndexOf("[");
					int bracketend = name.IndexOf("]");
					string teamname = name.Substring(bracketstart + 1, bracketend - bracketstart - 1);
					// Cuts the text just before the character ahead of "[". For example "Smith
					// [Blackburn]" gives team "Blackburn" and name "Smith".
					name = name.Substring(0, bracketstart - 1); // Remove team name text
					name = name.Replace("&nbsp;", "");
					
					// Update start for next search
					start = end + 6;

					// Display Details
					if (action == "icon soccer-ball")
					{
						name = name.Replace("(Own goal)", "O.G.");
						if (teamname == hometeam)
						{
							// Each goal adds one line, time then name, for example "23  Smith".
							this.lblHomeDetails.Text = this.lblHomeDetails.Text + time + "  " + name + "\r\n";
						}
						else if (teamname == awayteam)
						{
							this.lblAwayDetails.Text = this.lblAwayDetails.Text + time + "  " + name + "\r\n";
						}
					}
				} // End while loop
				
			}
			catch (Exception e2)
			{
				MessageBox.Show("ProcessDetailsData - " + e2.ToString());
			}
		}

		private string OpenStream(string url)
		{
			try
			{
				// Local Variables
				string txt = null;

				// Get content from page
				Stream s = null;
                
				// If DEBUG mode is turned on
				if (File.Exists(url))
				{
					// An existing local file is read directly instead of making a web request.
					StreamReader r = new StreamReader(url);
					txt = r.ReadToEnd();
					r.Close();
				}
				else
				{
					// Create request for URL
					HttpWebRequest wr;
					wr = (HttpWebRequest)HttpWebRequest.Create(url);
					// A 20-second TimeSpan gives a timeout of 20000 ms.
					wr.Timeout = (int)new TimeSpan(0, 0, 20).TotalMilliseconds;
                
					// Get response, return stream
					try
					{
						s = wr.GetResponse().GetResponseStream();
					}
					catch (WebException e)
					{
						if (e.Status == WebExceptionStatus.ProtocolError)
						{
							MessageBox.Show("ERROR RESPONSE");
							// We can still get the response
							s = e.Response.GetResponseStream();
						} 
						else if (e.Status == WebExceptionStatus.ConnectFailure)
						{
							MessageBox.Show("CONNECTION ERROR");
						}
						else if (e.Status == WebExceptionStatus.Timeout)
						{
							MessageBox.Show("TIMEOUT");
						}
						else if (e.Status == WebExceptionStatus.ReceiveFailure)
						{
							MessageBox.Show("RECEIVEFAILURE");
						}
						else if (e.Status == WebExceptionStatus.NameResolutionFailure)
						{
							MessageBox.Show("RECEIVEFAILURE");
						}
						else
						{
							MessageBox.Show("OpenStream3 - " + e.ToString());
						}
					}
					// Any other WebException leaves s null, so the method returns null.
					if (s != null)
					{
						try
						{
							StreamReader r;
							r = new StreamReader(s);
							r = new StreamReader(s);	// Second time is a bug fix
							txt = r.ReadToEnd ();
							r.Close();
						}
						catch (Exception e)
						{
							MessageBox.Show("OpenStream1 - " + e.ToString());
						}
					}
				}

				return txt;
			}
			catch (Exception e2)
			{
				MessageBox.Show("OpenStream2 - " + url + "\n" + e2.ToString());
				// Failures outside the inner handlers are shown with the url, and null is returned
				// so the caller skips parsing.
				return null;
			}

		}

		private void frmDetails_Load(object sender, System.EventArgs e)
		{
			upwindow.Hide();
			Cursor.Current = Cursors.Default;
		}

		private void frmDetails_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			upwindow.Show();
		}

		private void MI_Refresh_Click(object sender, System.EventArgs e)
		{
			LoadWebsiteData();
		}
	}
}
