/*
 * Shows a dialog for choosing competitions or teams to watch, drilling down through lists read
 * from text files in the assembly's folder. The constructor's arguments pick one mode.
 * LoadCompetitions, LoadTeamComps or LoadTeams then fills a list from a file, and DrawLeagues
 * turns the matching entries into stacked buttons on a scrollable panel. Plain buttons open a
 * nested instance of this form for the next level, while toggle buttons mark selections. When a
 * nested dialog closes with OK, its competitionbuttons or teambuttons are merged into the shared
 * watch lists, which are then sorted so the binary searches that preselect buttons keep working.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using FootballMonitor.Controls;
using FootballMonitor.Controls.Windows.Forms;

namespace FootballMonitor
{
	public class frmChooseCompetitions : FMForm
	{	
		/// <summary>
		/// Native call used only by GetMousePosition, which reads the first buffered point from it.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern bool GetMouseMovePoints(POINT[] pptBuf, uint nBufPoints, ref uint pnPointsRetrieved);	

		private System.Windows.Forms.Panel pnlLeagues;		
		private System.Windows.Forms.VScrollBar scroll;

		/// <summary>
		/// Toggle buttons created in competition mode; a parent form reads them after this dialog
		/// closes with OK.
		/// </summary>
		public ArrayList competitionbuttons = new ArrayList();
		/// <summary>
		/// Toggle buttons for teams, filled in the all-selected, search and competition-team modes
		/// and read back by the parent form.
		/// </summary>
		public ArrayList teambuttons = new ArrayList();
		private ArrayList allteams = new ArrayList();
		/// <summary>
		/// Raw lines of compteams.txt; DrawLeagues splits each on '|' into competition and team.
		/// </summary>
		private ArrayList allcompteams = new ArrayList();
		private ArrayList allcompetitions = new ArrayList();
		/// <summary>
		/// Distinct countries, kept sorted by CheckCountry so its binary search stays valid.
		/// </summary>
		private ArrayList allcountries = new ArrayList();
		/// <summary>
		/// Together with selectingcompetition, selectingteam and allselected, these pick the mode;
		/// an empty string means not set.
		/// </summary>
		private string selectingcountry = "";
		private string selectingcompetition = "";
		private string selectingteam = "";
		private System.Windows.Forms.TextBox txtSearch;
		private System.Windows.Forms.Button btnSearch;
		private System.Windows.Forms.Button btnSelected;
		private string path;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem MIOK;
		private System.Windows.Forms.Timer animationTimer;	
		/// <summary>
		/// Shared with the parent form and changed in place; null means that list is not being
		/// edited in this chain of dialogs.
		/// </summary>
		public ArrayList watchcompetitions;
		public ArrayList watchteams;		
		/// <summary>
		/// Set when any nested dialog's result adds or removes a watch entry.
		/// </summary>
		public bool changed;	
		private bool allselected;	
		private FootballMonitor.CTexts texts;
        private PictureBox PBImage1;
		/// <summary>
		/// Screen Y of the pointer at mouse down; starty is the panel's Y at that moment, and the
		/// two anchor a drag.
		/// </summary>
		private int y;
		private int starty;
		private bool mousedown;
		/// <summary>
		/// True once a drag has moved the panel, so a release after dragging is not taken as a
		/// country click.
		/// </summary>
		private bool moving;
		/// <summary>
		/// Throttles drag handling to one move per timer tick; AnimationTick clears it every 50 ms.
		/// </summary>
		private bool renderLockFlag;

		public frmChooseCompetitions(CSettings set, ArrayList competitions, ArrayList teams, string selectingcountry, string selectingcompetition, string selectingteam, CTexts texts, bool allselected) : base(set)
		{
			// Must run first, since the code below sets properties on controls it creates.
			InitializeComponent();

			settings = set;	
			// Location gives the assembly's location, and the list files and background image are
			// read from that same folder.
			this.path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			// The picture box is sized to its bitmap here and resized to the form in
			// frmChooseCompetitions_Resize.
			PBImage1.Image = new System.Drawing.Bitmap(Path.Combine(path, settings.backgroundimage));
			this.PBImage1.Size = new System.Drawing.Size(this.PBImage1.Image.Width, this.PBImage1.Image.Height);

			this.texts = texts;		
			watchcompetitions = competitions;
			watchteams = teams;
			btnSearch.Text = this.texts.GetText(12);
			btnSelected.Text = this.texts.GetText(74);
			
			if (watchteams != null)
			{				
				this.Text = this.texts.GetText(15);
			}
			else 
			{				
				// Text 16 is the title for choosing competitions, and 15 for choosing teams.
				this.Text = this.texts.GetText(16);
			}
			this.selectingcountry = selectingcountry;
			this.selectingcompetition = selectingcompetition;
			this.selectingteam = selectingteam;
			this.allselected = allselected;

			// The search row shows only on the top-level team list: teams being edited, and no
			// country, competition, search term or all-selected view.
			if (this.allselected || this.selectingteam != "" || watchteams == null || this.selectingcountry != "" || this.selectingcompetition != "")
			{
				this.txtSearch.Visible = false;
				this.btnSearch.Visible = false;
				this.btnSelected.Visible = false;
			}

			// A search term or the all-selected view needs the teams file. With no competition,
			// the competitions file is read. With a competition, the competition-team file is
			// read.
			if (this.selectingteam != "" || this.allselected)
			{
				LoadTeams();
			}
			else if (this.selectingcompetition == "")
			{
				LoadCompetitions();
			}
			else
			{
				LoadTeamComps();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The image is disposed first, since the loop below disposes the picture box but
				// not its bitmap.
				if (PBImage1 != null && PBImage1.Image != null)
				{
					PBImage1.Image.Dispose();
					PBImage1.Image = null;
				}
				// Dispose every dynamically created button, since each holds bitmaps created from
				// embedded resources. A copy is walked, as each Dispose leaves the panel.
				foreach (Control ctrl in new ArrayList(this.pnlLeagues.Controls))
				{
					ctrl.Dispose();
				}         
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The three search controls share the panel's top row (0–90, 90–155, 155–220), filling its
		/// 220-pixel width. Mouse handlers are wired to the form, the panel and the picture box, so
		/// a drag can start anywhere.
		/// </summary>
		private void InitializeComponent()
		{
            this.pnlLeagues = new System.Windows.Forms.Panel();
            this.scroll = new System.Windows.Forms.VScrollBar();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.MIOK = new System.Windows.Forms.MenuItem();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnSelected = new System.Windows.Forms.Button();
            this.animationTimer = new System.Windows.Forms.Timer();
            this.PBImage1 = new System.Windows.Forms.PictureBox();
            this.mainMenu1.MenuItems.Add(this.MIOK);
            this.MIOK.Text = "OK";
            this.MIOK.Click += new System.EventHandler(this.MIOK_Click);
            this.pnlLeagues.Controls.Add(this.txtSearch);
            this.pnlLeagues.Controls.Add(this.btnSearch);
            this.pnlLeagues.Controls.Add(this.btnSelected);
            this.pnlLeagues.Size = new System.Drawing.Size(220, 0);
            this.PBImage1.Location = new System.Drawing.Point(0, 0);
            this.PBImage1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.animationTimer.Enabled = true;
            this.animationTimer.Interval = 50;
            this.animationTimer.Tick += new System.EventHandler(this.AnimationTick );
            this.scroll.LargeChange = 30;
            this.scroll.Location = new System.Drawing.Point(224, 0);
            this.scroll.Maximum = 91;
            this.scroll.Size = new System.Drawing.Size(13, 264);
            this.scroll.ValueChanged += new System.EventHandler(this.scrollwindow);
            this.txtSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular);
            this.txtSearch.Size = new System.Drawing.Size(90, 26);
            this.txtSearch.Text = "";
            this.txtSearch.WordWrap = false;
            this.btnSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular);
            this.btnSearch.Location = new System.Drawing.Point(90, 0);
            this.btnSearch.Size = new System.Drawing.Size(65, 26);
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            this.btnSelected.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular);
            this.btnSelected.Location = new System.Drawing.Point(155, 0);
            this.btnSelected.Size = new System.Drawing.Size(65, 26);
            this.btnSelected.Text = "Selected";
            this.btnSelected.Click += new System.EventHandler(this.btnSelected_Click);
            this.Controls.Add(this.scroll);
            this.Controls.Add(this.pnlLeagues);
            this.Menu = this.mainMenu1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Text = "Choose Competitions";
            this.Resize += new System.EventHandler(this.frmChooseCompetitions_Resize);
            this.Load += new System.EventHandler(this.frmChooseCompetitions_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmChooseCompetitions_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmChooseCompetitions_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmChooseCompetitions_MouseMove);
            this.pnlLeagues.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmChooseCompetitions_MouseDown);
            this.pnlLeagues.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmChooseCompetitions_MouseUp);
            this.pnlLeagues.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmChooseCompetitions_MouseMove);
            this.PBImage1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmChooseCompetitions_MouseDown);
            this.PBImage1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmChooseCompetitions_MouseUp);
            this.PBImage1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmChooseCompetitions_MouseMove);
		}	

		/// <summary>
		/// Closing with OK is what makes the opening form merge this dialog's button states.
		/// </summary>
		private void MIOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void frmChooseCompetitions_Load(object sender, System.EventArgs e)
		{
			// The caller shows a wait cursor before opening this dialog, and it is reset here once
			// pending messages are handled.
			Application.DoEvents();
			Cursor.Current = Cursors.Default;
		}
		/// <summary>
		/// Each line is split on '|', and the part before it is the competition; its prefix before
		/// ':' is the country. For example, "A:B|x" gives competition "A:B" and country "A". If the
		/// file is missing, nothing is drawn.
		/// </summary>
		private void LoadCompetitions()
		{			
			if (File.Exists(path + "\\competitions.txt"))
			{				
				StreamReader sr = new StreamReader(path + "\\competitions.txt");
				string s = sr.ReadLine();
				while (s != null)
				{	
					string[] values = s.Split('|');
					this.allcompetitions.Add(values[0]);					
					string country = values[0].Split(':')[0];
					this.CheckCountry(country);
					s = sr.ReadLine();
				}
				sr.Close();
				this.DrawLeagues();
			}
			// The sort runs after DrawLeagues, so the buttons already drawn keep file order.
			this.allcompetitions.Sort();			
		}

		private void LoadTeamComps()
		{			
			if (File.Exists(path + "\\compteams.txt"))
			{
				StreamReader sr = new StreamReader(path + "\\compteams.txt");
				string s = sr.ReadLine();
				while (s != null)
				{	
					this.allcompteams.Add(s);		
					s = sr.ReadLine();
				}
				sr.Close();
				this.DrawLeagues();
			}
		}

		private void LoadTeams()
		{		
		
			if (File.Exists(path + "\\teams.txt"))
			{				
				StreamReader sr = new StreamReader(path + "\\teams.txt");
				string s = sr.ReadLine();
				while (s != null)
				{													
					// Matching is a case-insensitive substring test. With an empty selectingteam,
					// as in the all-selected view, IndexOf returns 0 and every line is kept.
					if (s.ToUpper().IndexOf(this.selectingteam.ToUpper()) >= 0)
					{
						this.allteams.Add(s);
					}
					s = sr.ReadLine();
				}
				sr.Close();
				this.DrawLeagues();
			}
		}	

		private void CheckCountry(string country)
		{
			// A negative result means the country is absent. It is then added and the list
			// re-sorted, so duplicates are skipped and later searches see sorted data.
			int i = allcountries.BinarySearch(0, allcountries.Count, country, new CaseInsensitiveComparer());		
			if (i < 0)
			{
				this.allcountries.Add(country);
				this.allcountries.Sort();
			}
		}	

		/// <summary>
		/// Builds one button per entry for the current mode, stacked from y downward. trigger
		/// records progress and is shown with any exception. At 96 DPI, buttons are 200×30 with a
		/// 10-pixel gap, so each row advances y by 40.
		/// </summary>
		private void DrawLeagues()
		{			
			int trigger = 0;
			float scaling = 1;
			// The scaling factor follows the device's CurrentAutoScaleDimensions. Any DPI other
			// than 96, 128 or 192 keeps the factor at 1.
			switch ((int) (this.CurrentAutoScaleDimensions.Width))
			{
				case 96: trigger = 0; scaling = 1.0F; break;
				case 128: trigger = 0; scaling = 1.39F; break;
				case 192: trigger = 0; scaling = 2.0F; break;
			}	

			try
			{
				int y = 10;
				if (!this.allselected && this.selectingteam == "" && this.watchteams != null && this.selectingcountry == "" && this.selectingcompetition == "")
				{
					// Leaves room for the search row: btnSearch spans 0–26, so the list starts at
					// 31 at 96 DPI.
					y = this.btnSearch.Bottom + 5;
				}				
				// At 128 DPI these give ygap 13, width 278 and height 41, since the casts truncate
				// 13.9, 278.0 and 41.7.
				int ygap = (int) (10 * scaling);
				int width = (int) (200 * scaling);
				int height = (int) (30 * scaling);
				
				// Lists the current watch teams, all preselected; clearing one removes it when the
				// parent merges.
				if (this.allselected)
				{
					foreach (string tm in this.watchteams)
					{					
						ToggleButton btn = new ToggleButton();
						trigger = 2;
						btn.BackgroundImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button.gif"));
						btn.ToggleImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button1.gif"));
						trigger = 3;
						// Centers the button in the space left of the scroll bar; with scroll.Left
						// 224 and width 200, x is 12.
						btn.Location = new Point((this.scroll.Left - width) / 2, y);
						btn.Size = new Size(width, height);	

						btn.BackColor = SystemColors.Control;
						btn.ForeColor = Color.White;
						btn.Text = tm;

						
						btn.BorderStyle = BorderStyle.None;
						btn.MouseDown += new MouseEventHandler(this.frmChooseCompetitions_MouseDown);
						btn.MouseUp += new MouseEventHandler(this.frmChooseCompetitions_MouseUp);							
						btn.MouseMove += new MouseEventHandler(this.frmChooseCompetitions_MouseMove);
						trigger = 4;
						btn.Selected = true;
						trigger = 5;
						this.teambuttons.Add(btn);
						trigger = 6;
						this.pnlLeagues.Controls.Add(btn);
						y = y + height + ygap;
					}
				}
				else if (this.selectingteam != "")
				{
					// Search results, each preselected if it is already in watchteams.
					foreach (string tm in this.allteams)
					{					
						ToggleButton btn = new ToggleButton();
						trigger = 2;
						btn.BackgroundImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button.gif"));
						btn.ToggleImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button1.gif"));
						trigger = 3;
						btn.Location = new Point((this.scroll.Left - width) / 2, y);
						btn.Size = new Size(width, height);	

						btn.BackColor = SystemColors.Control;
						btn.ForeColor = Color.White;
						btn.Text = tm;

						
						btn.BorderStyle = BorderStyle.None;
						btn.MouseDown += new MouseEventHandler(this.frmChooseCompetitions_MouseDown);
						btn.MouseUp += new MouseEventHandler(this.frmChooseCompetitions_MouseUp);							
						btn.MouseMove += new MouseEventHandler(this.frmChooseCompetitions_MouseMove);
						trigger = 4;
						if (this.CheckTeam(tm))
						{
							btn.Selected = true;
						}
						trigger = 5;
						this.teambuttons.Add(btn);
						trigger = 6;
						this.pnlLeagues.Controls.Add(btn);
						y = y + height + ygap;
					}
				}
				else if (this.selectingcountry == "" && this.selectingcompetition == "")
				{
					// Top level: one plain button per country, each opening a nested dialog for
					// that country.
					foreach (string s in this.allcountries)
					{
						trigger = 1;
						ButtonEx btn = new ButtonEx();
						trigger = 2;
						btn.BackgroundImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button.gif"));
						btn.ActiveBackgroundImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button1.gif"));
						trigger = 3;
						btn.Location = new Point((this.scroll.Left - width) / 2, y);
						btn.Size = new Size(width, height);	
						
						btn.BackColor = SystemColors.Control;
						btn.ForeColor = Color.White;
						btn.Text = s;
						
						btn.BorderStyle = BorderStyle.None;
						btn.MouseDown += new MouseEventHandler(this.frmChooseCompetitions_MouseDown);
						btn.MouseUp += new MouseEventHandler(this.frmChooseCompetitions_MouseUp);							
						btn.MouseMove += new MouseEventHandler(this.frmChooseCompetitions_MouseMove);
						trigger = 4;
						this.pnlLeagues.Controls.Add(btn);
						trigger = 7;
						btn.Click += new System.EventHandler(this.btnCountry_Click);
						trigger = 8;

						y = y + height + ygap;
					}
				}
				else if (this.selectingcountry != "")
				{
					foreach (string s in this.allcompetitions)
					{
						// Exact, case-sensitive match of the country prefix before ':'.
						if (s.Split(':')[0] == this.selectingcountry)
						{
							trigger = 1;
							// When teams are being chosen, a competition is a plain button that
							// opens its team list; when competitions are being chosen, it is a
							// toggle preselected from watchcompetitions.
							if (this.watchcompetitions == null)
							{
								ButtonEx btn = new ButtonEx();
								trigger = 2;
								btn.BackgroundImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button.gif"));
								btn.ActiveBackgroundImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button1.gif"));
								trigger = 3;
								btn.Location = new Point((this.scroll.Left - width) / 2, y);
								btn.Size = new Size(width, height);	
						
								btn.BackColor = SystemColors.Control;
								btn.ForeColor = Color.White;
								btn.Text = s;
						
								btn.BorderStyle = BorderStyle.None;
								btn.MouseDown += new MouseEventHandler(this.frmChooseCompetitions_MouseDown);
								btn.MouseUp += new MouseEventHandler(this.frmChooseCompetitions_MouseUp);							
								btn.MouseMove += new MouseEventHandler(this.frmChooseCompetitions_MouseMove);
								trigger = 4;
								btn.Click += new System.EventHandler(this.btnCompetition_Click);
								trigger = 5;
								trigger = 6;
								this.pnlLeagues.Controls.Add(btn);
							}
							else
							{								
								ToggleButton btn = new ToggleButton();
								trigger = 2;
								btn.BackgroundImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button.gif"));
								btn.ToggleImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button1.gif"));
								trigger = 3;
								btn.Location = new Point((this.scroll.Left - width) / 2, y);
								btn.Size = new Size(width, height);	
						
								btn.BackColor = SystemColors.Control;
								btn.ForeColor = Color.White;
								btn.Text = s;
						
								btn.BorderStyle = BorderStyle.None;
								btn.MouseDown += new MouseEventHandler(this.frmChooseCompetitions_MouseDown);
								btn.MouseUp += new MouseEventHandler(this.frmChooseCompetitions_MouseUp);							
								btn.MouseMove += new MouseEventHandler(this.frmChooseCompetitions_MouseMove);
								trigger = 4;
								if (this.CheckCompetition(s))
								{
									btn.Selected = true;
								}
								trigger = 5;
								this.competitionbuttons.Add(btn);
								trigger = 6;
								this.pnlLeagues.Controls.Add(btn);
							}
							trigger = 7;
							
							trigger = 8;

							y = y + height + ygap;
						}
					}
				}
				else 
				{
					foreach (string s in this.allcompteams)
					{
						// Rows of the chosen competition; the team name after '|' becomes the
						// button text.
						if (s.Split('|')[0] == this.selectingcompetition)
						{							
							trigger = 1;
							ToggleButton btn = new ToggleButton();
							trigger = 2;
							btn.BackgroundImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button.gif"));
							btn.ToggleImage = new System.Drawing.Bitmap(GetType().Assembly.GetManifestResourceStream("FootballMonitor.button1.gif"));
							trigger = 3;
							btn.Location = new Point((this.scroll.Left - width) / 2, y);
							btn.Size = new Size(width, height);	
						
							btn.BackColor = SystemColors.Control;
							btn.ForeColor = Color.White;
							btn.Text = s.Split('|')[1];
						
							btn.BorderStyle = BorderStyle.None;
							btn.MouseDown += new MouseEventHandler(this.frmChooseCompetitions_MouseDown);
							btn.MouseUp += new MouseEventHandler(this.frmChooseCompetitions_MouseUp);							
							btn.MouseMove += new MouseEventHandler(this.frmChooseCompetitions_MouseMove);
							trigger = 4;
							if (this.CheckTeam(s.Split('|')[1]))
							{
								btn.Selected = true;
							}
							trigger = 5;
							this.teambuttons.Add(btn);
							trigger = 6;
							this.pnlLeagues.Controls.Add(btn);
							trigger = 7;							

							trigger = 8;

							y = y + height + ygap;
						}
					}
				}
				trigger = 9;		
				// Removes the gap added after the last button: three rows from y 10 give y 130 and
				// height 120, which is the last button's bottom.
				this.pnlLeagues.Height = y - ygap;
				trigger = 10;
				// Added last, so the background picture sits behind the buttons within the panel.
				this.pnlLeagues.Controls.Add(PBImage1);
				if (this.pnlLeagues.Height < this.Height)
				{
					this.scroll.Visible = false;
				}
				else
				{
					// Scroll values range over the panel height, and one page is the form height.
					this.scroll.Maximum = this.pnlLeagues.Height;				
					this.scroll.LargeChange = this.Height;
					this.scroll.Visible = true;
				}
				trigger = 11;
			}
			catch (Exception ex)
			{
				MessageBox.Show(trigger + "\r\n" + ex.ToString());
			}
		}
		/// <summary>
		/// Precondition: watchcompetitions is sorted, since BinarySearch with a case-insensitive
		/// comparer gives no reliable answer on unsorted data.
		/// </summary>
		private bool CheckCompetition(string comp)
		{
			int i = watchcompetitions.BinarySearch(0, watchcompetitions.Count, comp, new CaseInsensitiveComparer());				
			return i >= 0;
		}
		/// <summary>
		/// Same sorted-list precondition as CheckCompetition, applied to watchteams.
		/// </summary>
		private bool CheckTeam(string team)
		{
			int i = watchteams.BinarySearch(0, watchteams.Count, team, new CaseInsensitiveComparer());		
			return i >= 0;			
		}
		private void scrollwindow(object sender, System.EventArgs e)
		{	
			if (!moving)
			{
				// Maps the value onto the hidden extent. With Maximum 500, LargeChange 300 and
				// both panel 500 and form 300 high, value 100 gives 100/201×200, so Y is −99.
				// During a drag, the panel was already placed by MouseMove.
				this.pnlLeagues.Location = new Point(this.pnlLeagues.Location.X, -(int) (this.scroll.Value / ((double) this.scroll.Maximum - this.scroll.LargeChange + 1) * (this.pnlLeagues.Height - this.Height)));
			}
			// Offsets the picture opposite to the panel, so the background stays still on screen
			// while buttons scroll.
			this.PBImage1.Location = new Point(this.PBImage1.Location.X, -this.pnlLeagues.Location.Y);
		}

		private void btnCountry_Click(object sender, System.EventArgs e)
		{
			if (!moving)
			{			
				Cursor.Current = Cursors.WaitCursor;
				// Opens the same form for this country, sharing both watch lists.
				frmChooseCompetitions frm = new frmChooseCompetitions(this.settings, this.watchcompetitions, this.watchteams, ((ButtonEx) sender).Text, "", "", this.texts, false);			
				if (frm.ShowDialog() == DialogResult.OK)
				{
					// With no competition list, the sub-dialog worked on the same team list
					// object. Its result is taken over, and a change it made is added to
					// the earlier ones.
					if (this.watchcompetitions == null)
					{					
						this.watchteams = frm.watchteams;					
						this.changed = this.changed || frm.changed;					
					}
					else
					{
						bool found;
						// Merge: a selected button's competition is added if absent, and an
						// unselected one is removed.
						foreach (ToggleButton btn in frm.competitionbuttons)
						{
							if (btn.Selected)
							{
								found = false;
								foreach (string comp in this.watchcompetitions)
								{
									if (btn.Text == comp)
									{
										found = true;
									}
								}
								if (!found)
								{
									this.watchcompetitions.Add(btn.Text);
									this.changed = true;
								}
							}
							else
							{
								// Restarts the enumeration after each Remove, since changing an
								// ArrayList while enumerating it throws. The loop also removes
								// repeated copies.
								while (true)
								{
									bool done = true;
									foreach (string comp in this.watchcompetitions)
									{
										if (btn.Text == comp)
										{
											this.watchcompetitions.Remove(comp);
											this.changed = true;
											done = false;
											break;
										}
									}
									if (done)
									{
										break;
									}
								}
							}
						}
						// Keeps the list sorted for CheckCompetition's binary search.
						this.watchcompetitions.Sort();
					}
				}
				frm.Dispose();
				frm = null;
				this.Show();
				Cursor.Current = Cursors.Default;	
			}
		}

		private void btnCompetition_Click(object sender, System.EventArgs e)
		{			
			Cursor.Current = Cursors.WaitCursor;
			// Opens the team list of this competition, sharing both watch lists.
			frmChooseCompetitions frm = new frmChooseCompetitions(this.settings, this.watchcompetitions, this.watchteams, "", ((ButtonEx) sender).Text, "", this.texts, false);			
			if (frm.ShowDialog() == DialogResult.OK)
			{					
				bool found;
				// Same add-or-remove merge as in btnCountry_Click, applied to teams, followed by a
				// sort for CheckTeam.
				foreach (ToggleButton btn in frm.teambuttons)
				{
					if (btn.Selected)
					{
						found = false;
						foreach (string team in this.watchteams)
						{
							if (btn.Text == team)
							{
								found = true;
							}
						}
						if (!found)
						{
							this.changed = true;
							this.watchteams.Add(btn.Text);
						}
					}
					else
					{
						while (true)
						{
							bool done = true;
							foreach (string team in this.watchteams)
							{
								if (btn.Text == team)
								{
									this.watchteams.Remove(team);
									this.changed = true;
									done = false;
									break;
								}
							}
							if (done)
							{
								break;
							}
						}
					}
				}
				this.watchteams.Sort();
			}
			frm.Dispose();
			frm = null;	
			this.Show();
			Cursor.Current = Cursors.Default;		
		}

		private void btnSelected_Click(object sender, System.EventArgs e)
		{			
			Cursor.Current = Cursors.WaitCursor;
			// Opens the all-selected view, where each current watch team is shown preselected;
			// teams cleared there are removed by the merge below.
			frmChooseCompetitions frm = new frmChooseCompetitions(this.settings, this.watchcompetitions, this.watchteams, "", "", "", this.texts, true);			
			if (frm.ShowDialog() == DialogResult.OK)
			{					
				bool found;
				foreach (ToggleButton btn in frm.teambuttons)
				{
					if (btn.Selected)
					{
						found = false;
						foreach (string team in this.watchteams)
						{
							if (btn.Text == team)
							{
								found = true;
							}
						}
						if (!found)
						{
							this.changed = true;
							this.watchteams.Add(btn.Text);
						}
					}
					else
					{
						while (true)
						{
							bool done = true;
							foreach (string team in this.watchteams)
							{
								if (btn.Text == team)
								{
									this.watchteams.Remove(team);
									this.changed = true;
									done = false;
									break;
								}
							}
							if (done)
							{
								break;
							}
						}
					}
				}
				this.watchteams.Sort();
			}
			frm.Dispose();
			frm = null;	
			this.Show();
			Cursor.Current = Cursors.Default;		
		}

		private void frmChooseCompetitions_Resize(object sender, System.EventArgs e)
		{
			// The picture box is sized to the form, so CenterImage centers the background in the
			// visible area.
			this.scroll.Height = this.Height;
            PBImage1.Size = new Size(this.Width, this.Height);
		}

		private void btnSearch_Click(object sender, System.EventArgs e)
		{	
			try
			{
				// A blank or whitespace-only term opens nothing.
				if (this.txtSearch.Text.Trim() != "")
				{
					Cursor.Current = Cursors.WaitCursor;
					// The trimmed text becomes selectingteam, which runs LoadTeams as a
					// case-insensitive substring filter.
					frmChooseCompetitions frm = new frmChooseCompetitions(this.settings, this.watchcompetitions, this.watchteams, "", "", this.txtSearch.Text.Trim(), this.texts, false);			
					if (frm.ShowDialog() == DialogResult.OK)
					{							
						bool found;
						foreach (ToggleButton btn in frm.teambuttons)
						{
							if (btn.Selected)
							{
								found = false;
								foreach (string team in this.watchteams)
								{
									if (btn.Text == team)
									{
										found = true;
									}
								}
								if (!found)
								{
									this.changed = true;
									this.watchteams.Add(btn.Text);
								}
							}
							else
							{
								while (true)
								{
									bool done = true;
									foreach (string team in this.watchteams)
									{
										if (btn.Text == team)
										{
											this.watchteams.Remove(team);
											this.changed = true;
											done = false;
											break;
										}
									}
									if (done)
									{
										break;
									}
								}
							}
						}
						this.watchteams.Sort();
					}
					frm.Dispose();
					frm = null;	
					this.Show();
					Cursor.Current = Cursors.Default;	
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}
		private void frmChooseCompetitions_MouseDown(object sender, MouseEventArgs e)
		{			
			this.moving = false;
			this.mousedown = true;
			// Records the drag anchor; every mouse-down resets moving, so a new press can click
			// again.
			this.y = this.GetMousePosition().Y;
			this.starty = this.pnlLeagues.Location.Y;
		}

		private void frmChooseCompetitions_MouseUp(object sender, MouseEventArgs e)
		{			
			this.moving = false;
			this.mousedown = false;
		}

		private void frmChooseCompetitions_MouseMove(object sender, MouseEventArgs e)
		{
			if (!this.renderLockFlag)
			{
				this.renderLockFlag = true;
				if (this.mousedown)
				{			
					// Dragging happens only when the panel is taller than the form.
					if (this.pnlLeagues.Height > this.Height)
					{
						// The panel follows the pointer from its starting Y. With starty 0, press
						// at 200 and pointer at 150, newy is −50.
						int newy = this.starty - (this.y - this.GetMousePosition().Y);
						if (newy > 0)
						{
							newy = 0;
						}
						// Clamps so the panel's bottom never rises above the form's bottom; with
						// panel 500 and form 300, the lowest Y is −200.
						if (newy < -this.pnlLeagues.Height + this.Height)
						{
							newy = -this.pnlLeagues.Height + this.Height;
						}
						// Moves of 5 pixels or less are ignored, so a tap with slight jitter still
						// counts as a click.
						if (Math.Abs(this.pnlLeagues.Location.Y - newy) > 5)
						{
							this.moving = true;
							this.pnlLeagues.Location = new Point(this.pnlLeagues.Location.X, newy);
							// Setting Value fires scrollwindow; because moving is already true, it
							// only realigns the picture box.
							this.scroll.Value = Math.Abs(this.pnlLeagues.Location.Y);
						}
					}
				}
			}
		}	
		
		
		/// <summary>
		/// Returns the first buffered point with both coordinates divided by 4, so x 400 becomes
		/// 100. If the call fails, it returns (0,0).
		/// </summary>
		private Point GetMousePosition()
		{
			Point pt = new Point(0, 0);
			POINT[] ptS = new POINT[3];
			uint pnPointsRetreived = 0;
			uint nBufPoints = (uint) ptS.Length;
			if (GetMouseMovePoints(ptS, nBufPoints, ref pnPointsRetreived) == true)
			{
				pt.X = ptS[0].x / 4;
				pt.Y = ptS[0].y / 4;
			}
			return pt;
		}

		private void AnimationTick(object sender, EventArgs e)
		{
			this.renderLockFlag = false;
		}
		/// <summary>
		/// Matches the native point layout of two 32-bit integers in x, y order, as
		/// GetMouseMovePoints fills it.
		/// </summary>
		public struct POINT
		{
			public int x;
			public int y;
		}
	}
}
