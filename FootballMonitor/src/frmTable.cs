/*
 * Shows one competition's league table in a CLeagueControl, with a Fixtures button below it. At
 * construction the table is read from a per-competition cache file beside the executable when one
 * exists. Otherwise, and always on Refresh, the standings page is downloaded, its rows are cut out
 * of the HTML and stripped of tags into string arrays, and the result is handed to the control and
 * written back to the cache. The cache stores one row per line with fields joined by '|', the same
 * separator the HTML parsing produces, so both paths give the control data of the same shape.
 */
using System;
using FootballMonitor.Controls;
using FootballMonitor.Controls.Windows.Forms;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Reflection;
using System.ComponentModel;

namespace FootballMonitor 
{
	public class frmTable : FMForm
	{
		private CLeagueControl league;
		private ButtonEx btnFixtures;
		private MainMenu mainMenu1;
		private MenuItem MIRefresh;
		
		private CTexts texts;
		private CCompetition comp;
		private string path;
		/// <summary>
		/// [team] is replaced with the competition number to address that competition's table.
		/// </summary>
		private string url="http://sports.opera.com/page.php?sport=soccer&language_id=en&page=competition&view=tables&round_id=[team]";

		public frmTable(CSettings settings,CCompetition comp,CTexts texts) : base(settings)
		{
			this.texts=texts;
			InitializeComponent();

			this.settings=settings;
			Text=this.texts.GetText(11);
			MIRefresh.Text=this.texts.GetText(36);
			btnFixtures.Text=this.texts.GetText(73);

			path=Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			league.SetTexts(this.settings,this.texts);

			this.comp=comp;
			// An empty matches address hides the Fixtures button, so frmMatches can be reached
			// only for competitions that have one.
			if(this.comp.matchesurl=="") 
			{
				btnFixtures.Visible=false;
			}

			// true lets a cached copy be used; only the Refresh menu forces a download.
			LoadWebsiteData(true);
		}
	
		/// <summary>
		/// Frees the two button images that InitializeComponent loads from resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			btnFixtures.BackgroundImage.Dispose();
			btnFixtures.ActiveBackgroundImage.Dispose();
			base.Dispose (disposing);
		}

		private void InitializeComponent()
		{
			this.league = new FootballMonitor.CLeagueControl();
			this.btnFixtures=new ButtonEx();
			this.mainMenu1 = new MainMenu();
			this.MIRefresh = new MenuItem();
			// 
			// league
			// 
			this.league.Font = new Font("Tahoma", 6F);
			this.league.Size = new Size(240, 272);
			this.league.Text = "";
			this.league.DoubleBufferEnabled = true;

			// BUTTON
			this.btnFixtures.Location = new Point(8, 152);
			this.btnFixtures.Size = new Size(224, 34);
			this.btnFixtures.Text = "Fixtures";
			this.btnFixtures.Click += new EventHandler(this.btnFixtures_Click);
			this.btnFixtures.BackColor = SystemColors.Control;
			this.btnFixtures.BackgroundImage = new Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button6.gif"));
			this.btnFixtures.ActiveBackgroundImage= new Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button6s.gif"));

			this.btnFixtures.ForeColor = Color.White;
			this.btnFixtures.BorderStyle = BorderStyle.None;
						
			this.mainMenu1.MenuItems.Add(this.MIRefresh);
			// MIRefresh
			this.MIRefresh.Text = "Refresh";
			this.MIRefresh.Click += new EventHandler(this.MIRefresh_Click);

			// 
			// frmTable
			// 
			this.Controls.Add(this.btnFixtures);
			this.Controls.Add(this.league);
			this.Menu = this.mainMenu1;
			this.Text = "League Table";
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Resize += new EventHandler(this.frmTable_Resize);
			this.Closing += new CancelEventHandler(this.frmTable_Closing);
			this.Load += new EventHandler(this.frmTable_Load);
		}	

		private void MIRefresh_Click(object sender, EventArgs e)
		{
			Cursor.Current=Cursors.WaitCursor;
			LoadWebsiteData(false);
			Cursor.Current=Cursors.Default;
		}
	
		private void frmTable_Load(object sender, EventArgs e)
		{
			Cursor.Current=Cursors.Default;
		}

		private void LoadWebsiteData(bool checkcache) 
		{
			try
			{
				// The cache file is lg<number>.dat in the executable's folder, for example
				// lg12.dat for competition 12.
				string fl=path+"\\lg"+comp.number+".dat";
	
				// CHECK FOR LOCALLY CACHED FILE
				if(checkcache && File.Exists(fl))
				{
					StreamReader sr=new StreamReader(fl);
					string line=sr.ReadLine();
					System.Collections.ArrayList standings=new System.Collections.ArrayList();
					if(line!=null) 
					{
						do 
						{
							// Each line splits back into the fields SaveLeagueCache joined with
							// '|'; an empty file gives an empty table.
							string[] temp=line.Split('|');
							standings.Add(temp);

							line=sr.ReadLine();
						} 
						while(line!=null);
					}
					sr.Close();
					league.Data = standings;
				}
				else 
				{
					// SET UP AND LOAD WEBSITE DATA
					string websitedata=null;
					string tempurl=url.Replace("[team]",comp.number.ToString());
					websitedata=OpenStream(tempurl);
					// When the download fails, OpenStream returns null and both the table and its
					// cache are left unchanged.
					if(websitedata!=null)
					{
						ProcessWebsiteData(websitedata);
						// Saves whatever ProcessWebsiteData assigned, even an empty or partial
						// list.
						SaveLeagueCache();
					}
				}
			} 
			catch(Exception ex) 
			{
				MessageBox.Show("LoadWebsiteData - "+ex.ToString());
			}
		}

		// Get website contents
		private static string OpenStream(string url) 
		{
			try 
			{
				string tempString=null;
				Stream streamDown = null;

				HttpWebRequest webreq = (HttpWebRequest)WebRequest.Create(url);
				// Uses a 20 second timeout; HTTP/1.0 without keep-alive closes the connection
				// after each request.
				webreq.Timeout = (int)new TimeSpan(0,0,20).TotalMilliseconds;
				webreq.KeepAlive = false;
				webreq.ProtocolVersion = HttpVersion.Version10;

				try 
				{
					streamDown = webreq.GetResponse().GetResponseStream();
				} 
				catch(WebException ex) 
				{
					// For an HTTP error status, the error body is shown and nothing is returned, so
					// the table and its cache stay as they were.
					if(ex.Status==WebExceptionStatus.ProtocolError) 
					{
						streamDown=ex.Response.GetResponseStream();
						StreamReader srd = new StreamReader(streamDown);
						srd = new StreamReader(streamDown);
						tempString = srd.ReadToEnd();
						srd.Close();
						
						MessageBox.Show("ERROR RESPONSE\n"+tempString);
						return null;
					} 
					else if(ex.Status==WebExceptionStatus.ConnectFailure) 
					{
						// For these remaining failures a message is shown and streamDown stays
						// null, so null is returned.
						MessageBox.Show("CONNECTION ERROR");
					} 
					else if(ex.Status==WebExceptionStatus.Timeout) 
					{
						MessageBox.Show("TIMEOUT");
					} 
					else if(ex.Status==WebExceptionStatus.ReceiveFailure) 
					{
						MessageBox.Show("RECEIVEFAILURE");
					} 
					else if(ex.Status==WebExceptionStatus.NameResolutionFailure) 
					{
						MessageBox.Show("RECEIVEFAILURE");
					} 
					else 
					{
						MessageBox.Show("OpenStream3 - "+ex.ToString());
					}
				}

				if(streamDown!=null) 
				{
					try 
					{
						StreamReader srd = new StreamReader(streamDown);
						srd = new StreamReader(streamDown);
						tempString = srd.ReadToEnd();
						srd.Close();
					} 
					catch(Exception ex) 
					{
						MessageBox.Show("OpenStream1 - "+ex.ToString());
					}
				}

				return tempString;	
			} 
			catch(Exception ex) 
			{
				MessageBox.Show("OpenStream2 - "+ex.ToString());
				return null;
			}
		}
	
		/// <summary>
		/// Each row is the text from one "&lt;td class=\"rank" marker up to the next, and the last
		/// row runs to &lt;tfoot&gt;, or to &lt;/table&gt; if there is none; three markers give
		/// three rows. If neither end tag follows, Substring throws, and the rows found so far are
		/// still assigned.
		/// </summary>
		private void ProcessWebsiteData(string data) 
		{
			System.Collections.ArrayList standings=new System.Collections.ArrayList();

			try 
			{
				int indexstart=0;
				int indexend=0;

				indexstart=data.IndexOf("<td class=\"rank",indexend+1);
				while(indexstart!=-1) 
				{
					indexend=data.IndexOf("<td class=\"rank",indexstart+1);
						
					if(indexend!=-1) 
					{
						string[] temp=RemoveTagData(data.Substring(indexstart,indexend-indexstart)).Split('|');
						standings.Add(temp);
						indexstart=indexend;
					} 
					else 
					{
						indexend=data.IndexOf("<tfoot>",indexstart);
						if(indexend==-1) 
						{
							indexend=data.IndexOf("</table>",indexstart);
						}
						string[] temp=RemoveTagData(data.Substring(indexstart,indexend-indexstart)).Split('|');
						standings.Add(temp);
						indexstart=-1;
					}
				}
			} 
			catch(Exception ex) 
			{
				MessageBox.Show("ProcessWebsiteData - "+ex.ToString());
			}
			league.Data = standings;
		}

		/// <summary>
		/// Keeps the text between tags, trimmed, with each non-empty piece followed by '|'. For
		/// "&lt;td&gt;1&lt;/td&gt;&lt;td&gt;Team&lt;/td&gt;" the result is "1|Team|", which Split
		/// turns into "1", "Team" and "". Text after a '&lt;' that has no '&gt;' is dropped, and an
		/// exception yields an empty string.
		/// </summary>
		private string RemoveTagData(string data) 
		{
			try 
			{
				string newstring="";
				int pos=0;
		
				while(true) 
				{
					pos=data.IndexOf("<");
					if(pos==-1) 
					{
						newstring+=data.Trim();
						return newstring;
					} 
					else 
					{
						if(pos>0) 
						{
							if(data.Substring(0,pos).Trim()!="")
							{
								newstring+=data.Substring(0,pos).Trim()+"|";
							}
							data=data.Substring(pos);
						}
					}

					pos=data.IndexOf(">");
					if(pos==-1) 
					{
						return newstring;
					} 
					else 
					{
						if(pos>0) 
						{
							data=data.Substring(pos+1);
						}
					}
				}
			} 
			catch(Exception ex) 
			{
				MessageBox.Show("RemoveTagData - "+ex.ToString());
			}

			return "";
		}

		private void frmTable_Resize(object sender, EventArgs e) 
		{
			// Pins the button to the bottom edge and gives the table the rest: at Height 268 the
			// button sits at y=234 and the table is 234 high.
			btnFixtures.Location=new Point(8,Height-btnFixtures.Height);
			league.Size=new Size(Width,Height-btnFixtures.Height);
		}

		private void frmTable_Closing(object sender, CancelEventArgs e) 
		{
		}

		// SAVE LEAGUE TABLE CACHE
		private void SaveLeagueCache() 
		{
			// Writes one line per row with its fields joined by '|', the format LoadWebsiteData
			// reads back; the file is overwritten each time.
			string fl=path+"\\lg"+comp.number+".dat";
			StreamWriter sw=new StreamWriter(fl);

			System.Collections.ArrayList data=league.Data;

			foreach(string[] line in data) 
			{
				for(int count=0;count<line.Length;count++) 
				{
					if(count==0) 
					{
						sw.Write(line[count]);
					}
					else 
					{
						sw.Write("|"+line[count]);
					}
				}
				sw.WriteLine();
			}

			sw.Close();
		}

		private void btnFixtures_Click(object sender, EventArgs e) 
		{
			try 
			{
				// ShowDialog blocks until frmMatches closes; that form is then disposed and this
				// one shown again.
				Cursor.Current=Cursors.WaitCursor;
				frmMatches f=new frmMatches(settings,comp,texts);
				f.ShowDialog();
				f.Dispose();
				f=null;
				Show();
			} 
			catch(Exception ex) 
			{
				MessageBox.Show(ex.ToString());
			}
		}
	}
}
