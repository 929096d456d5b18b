/*
 * Shows one competition's matches in a scores table, sorted by date and then by home team. The
 * constructor and the Refresh menu item both call LoadWebsiteData. It reads matches from a
 * '|'-separated cache file in the executable's folder. When that file is missing or empty, or on
 * refresh, it takes them from a CFixtures built for the competition instead. The list is then
 * sorted and handed to the table.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using FootballMonitor.Controls;
using FootballMonitorService;

namespace FootballMonitor
{
	public class frmMatches : Controls.FMForm
	{
		private CScores scores;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem MIRefresh;
		private ArrayList matches = new ArrayList(); 
		private string path;
		private CTexts texts;
		private CCompetition comp;

		public frmMatches(CSettings settings, CCompetition comp, CTexts texts) : base(settings)
		{
			InitializeComponent();

			// set view
			scores.allscores = true;
			scores.drawcompetition = false;
			scores.drawdates = true;

			path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			this.settings = settings;
			this.comp = comp;
			this.texts = texts;

			// replace text
			MIRefresh.Text = this.texts.GetText(36);
			this.Text = this.texts.GetText(73);

			// load website data
			LoadWebsiteData(true);

			// default mouse
			Cursor.Current = Cursors.Default;
		}


		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.scores = new CScores();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.MIRefresh = new System.Windows.Forms.MenuItem();
			// 
			// scores
			// 
			this.scores.Location = new System.Drawing.Point(2, 0);
			this.scores.Size = new System.Drawing.Size(236, 200);
			this.scores.BackColor = System.Drawing.Color.White;
			this.scores.ForeColor = System.Drawing.Color.Black;
			this.scores.Font = new System.Drawing.Font("Tahoma", 6F, System.Drawing.FontStyle.Regular);
			this.scores.DoubleBufferEnabled = true;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.MIRefresh);
			// 
			// MIRefresh
			// 
			this.MIRefresh.Text = "Refresh";
			this.MIRefresh.Click += new System.EventHandler(this.MIRefresh_Click);

			// 
			// frmMatches
			// 
			this.Controls.Add(this.scores);
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Menu = this.mainMenu1;
			this.Text = "frmMatches";
			this.Resize += new System.EventHandler(this.frmMatches_Resize);
		}



		
		// load website data
		private void LoadWebsiteData(bool checkcache)
		{
			try
			{
				// The cache file name comes from the competition number: for number 3 it is
				// "lg3.mat" in the assembly's folder.
				string filename = path + @"\lg" + comp.number + ".mat";

				if (checkcache && File.Exists(filename))
				{
					StreamReader sr = null;
					string line;
					string[] values;
					CMatch match;

					// read local file
					sr = new StreamReader(filename);
					try
					{
						// read in all
						line = sr.ReadLine();

						// must be in cache
						if (line == null)
						{
							// An empty file counts as no cache, so the CFixtures branch below runs
							// instead.
							checkcache = false;
							sr.Close();
						}
						else
						{
							do
							{
								// read in values
								values = line.Split(new Char[] { '|' });
								// Each line holds, in order, a date, two text fields and two
								// integers.
								match = new CMatch(Convert.ToDateTime(values[0]), comp.name, values[1], values[2], Convert.ToInt32(values[3]), Convert.ToInt32(values[4]));
								matches.Add(match);
								line = sr.ReadLine();
							} while (line != null);
						}
					}
					catch (Exception ex)
					{
						MessageBox.Show("LoadWebsiteData - " + ex.ToString());
					}
					// always happens
					finally
					{
						sr.Close();
					}
				}

				// This runs on refresh or when no cache file exists, and it replaces the list
				// rather than adding to it.
				if (!checkcache || !File.Exists(filename))
				{
					CFixtures fixtures = new CFixtures(comp);
					matches = fixtures.matches;
				}
				
				// sort array
				SortMatches();

				// add to scores table
				scores.AddScores(matches, settings, texts);
			}
			catch (Exception ex)
			{
				MessageBox.Show("LoadWebsiteData - " + ex.ToString());
			}
		}


		#region "Match sorting"

		private class MatchSorter : IComparer
		{		
			public int Compare(object x, object y)
			{
				CMatch m1 = (CMatch)x;
				CMatch m2 = (CMatch)y;

				// Matches on the same date are ordered by their home team string.
				if (m1.date != m2.date)
					return ((m1.date.CompareTo(m2.date)));
				else
					return (m1.hometeam.CompareTo(m2.hometeam));
			}
		}
		
		private void SortMatches()
		{
			matches.Sort(new MatchSorter());
		}
		
		#endregion "Match sorting"



		
		// event handlers

		private void frmMatches_Resize(object sender, System.EventArgs e)
		{
			// The table keeps its width but follows the form's height.
			scores.Size = new Size(scores.Width, Height);
		}

		private void MIRefresh_Click(object sender, System.EventArgs e)
		{
			// Refresh skips the cache, so the matches always come from CFixtures.
			Cursor.Current = Cursors.WaitCursor;
			LoadWebsiteData(false);
			Cursor.Current = Cursors.Default;
		}
	}
}
