/*
 * Lets the user pick which teams to watch from two checkbox lists: lvSelect holds known teams not
 * being watched and lvSelected holds the watched ones. On load the known teams come from
 * teams.txt. If that file is missing and the user agrees, they come instead from a page fetched
 * over HTTP, or from test.txt when usefile is set. Each row of that page is parsed for two team
 * names, which are trimmed and merged into the sorted allteams list and written to teams.txt. Add
 * and Remove move checked names between the lists, and the OK menu item ends the dialog with
 * DialogResult.OK so the caller can read lvSelected.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Net;

namespace FootballMonitor
{
	public class frmChooseTeams : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.ListView lvSelect;
		/// <summary>
		/// Public so the calling form can read the chosen names once ShowDialog returns OK.
		/// </summary>
		public System.Windows.Forms.ListView lvSelected;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Button btnGetTeams;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem MIOK;
        private ColumnHeader columnHeader2;
        /// <summary>
        /// Empty until the Load handler sets it; btnGetTeams_Click also builds the test.txt path
        /// from it.
        /// </summary>
        private string path;
        /// <summary>
        /// Every known team name, kept sorted by CheckTeams so its binary search works, and written
        /// out whole to teams.txt after each parse.
        /// </summary>
        private ArrayList allteams = new ArrayList();
        /// <summary>
        /// The caller's watch list; only read here, to fill lvSelected and to keep those names out
        /// of lvSelect at load.
        /// </summary>
        private ArrayList watchteams;
        /// <summary>
        /// When true, the page is read from test.txt in the executable's directory instead of being
        /// downloaded.
        /// </summary>
        private bool usefile = false;
        private string mainurl = "http://m.flashscores.co.uk/soccer/";

        public frmChooseTeams(ArrayList teams, bool usefile)
		{
			InitializeComponent();
            watchteams = teams;
            this.usefile = usefile;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

        /// <summary>
        /// Merges names into allteams without duplicates. Each name is trimmed and looked up with a
        /// case-insensitive binary search; if it is absent, it is appended and the list is
        /// re-sorted so the next search still sees an ordered list. For example, with allteams
        /// holding "Team A", the input ["team a ", " Team B"] adds only "Team B".
        /// </summary>
        void CheckTeams(string[] teams)
        {
            // Sorted first because names read from teams.txt are added without sorting.
            allteams.Sort();

            int res;

            foreach (string s in teams)
            {
                // BinarySearch gives a negative number when no match is found.
                res = allteams.BinarySearch(0, allteams.Count, s.Trim(), new CaseInsensitiveComparer());

                if (res < 0)
                {
                    allteams.Add(s.Trim());
                    allteams.Sort();
                }
            }
        }

        /// <summary>
        /// Returns the text at url. A path to an existing local file is read directly; anything
        /// else is fetched over HTTP with a 20-second (20000 ms) timeout. A null result means
        /// nothing could be read, and callers then skip parsing.
        /// </summary>
        string OpenStream(string url)
        {
            string result;
            Stream stream;
            HttpWebRequest webRequest;
            StreamReader sourcestream;

            try
            {
                result = null;
                stream = null;

                if (File.Exists(url) == true)
                {
                    sourcestream = new StreamReader(url);
                    result = sourcestream.ReadToEnd();
                    sourcestream.Close();
                }
                else
                {
                    webRequest = (HttpWebRequest)WebRequest.Create(url);
                    webRequest.Timeout = (int)new TimeSpan(0, 0, 20).TotalMilliseconds;

                    try
                    {
                        stream = webRequest.GetResponse().GetResponseStream();
                    }
                    catch (WebException e)
                    {
                        // An HTTP error status still carries a response body, so that body is
                        // read; any other web failure leaves stream null and the method returns
                        // null.
                        if (e.Status == WebExceptionStatus.ProtocolError)
                        {
                            stream = e.Response.GetResponseStream();
                        }
                    }

                    if (stream != null)
                    {
                        try
                        {
                            sourcestream = new StreamReader(stream);
                            sourcestream = new StreamReader(stream);
                            result = sourcestream.ReadToEnd();
                            sourcestream.Close();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("OpenStream1 - " + ex.ToString());
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a malformed url, is shown and turned into a null
                // result.
                MessageBox.Show("OpenStream2 - " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Walks the page row by row, pulls the two team names out of each row and merges them with
        /// CheckTeams, then rewrites teams.txt from the whole sorted list. If anything throws, the
        /// message is shown and teams.txt is not rewritten, although allteams may already hold
        /// names added before the failure.
        /// </summary>
        void ProcessWebsiteData(string data)
        {
            try
            {
                int startindex;
                int endindex;

                //find the start of the game list
                startindex = data.IndexOf("<div id=\"score-data\">") + "<div id=\"score-data\">".Length + 4;
                //find the start of the next section (league)
                endindex = data.IndexOf("</h4>", startindex);
                //get the league text
                string leaguetxt = data.Substring(startindex, endindex - startindex);

                // The first league text runs from 4 characters past the score-data div tag up to
                // the first "</h4>"; rows are parsed from just after that tag.
                startindex = endindex + "</h4>".Length;

                string cell;
                string[] teams;

                int start, end;

                // Each pass consumes one row ending in "<br />", first taking in a league heading
                // if one starts exactly here. The loop stops when a "</div>" begins exactly at the
                // current position.
                while (true)
                {
                    //find the end of the datagrid
                    endindex = data.IndexOf("</div>", startindex);
                    //if the game list start is at the same place then we have got to the end
                    if (startindex == endindex)
                    {
                        break;
                    }
                    //find the start of the next section (league)
                    endindex = data.IndexOf("<h4>", startindex);
                    //make sure it is at the same place we have searched to
                    if (startindex == endindex)
                    {
                        //find the end of the next section (league)
                        endindex = data.IndexOf("</h4>", startindex);
                        //get the league text
                        leaguetxt = data.Substring(startindex + "<h4>".Length, endindex - startindex - "<h4>".Length);
                        //update the search position
                        startindex = endindex + "</h4>".Length;
                    }

                    //find the end of the cell we want to search
                    endindex = data.IndexOf("<br />", startindex) + "<br />".Length;

                    //get the cell
                    cell = data.Substring(startindex, endindex - startindex);

                    //find the start and end of the part we want from within that cell
                    start = cell.IndexOf(">") + 1;
                    // timetxt is the row's time: the text between the first ">" and the next "<".
                    end = cell.IndexOf("<", start);

                    //get the text
                    string timetxt = cell.Substring(start, end - start);

                    //get the text
                    if (cell.Substring(end, 5) == "<span")
                    {
                        // If a span follows the time, the names start after the first
                        // "</span></span>" (14 characters); otherwise they start after the first
                        // "</span>" (7 characters). They end at the next "<strong>".
                        start = cell.IndexOf("</span></span>") + 14;
                    }
                    else
                    {
                        start = cell.IndexOf("</span>") + 7;
                    }

                    end = cell.IndexOf("<strong>", start);
                    cell = cell.Substring(start, end - start);

                    // For example, "Team A - Team B" splits into "Team A " and " Team B", which
                    // CheckTeams trims.
                    teams = cell.Split('-');

                    CheckTeams(teams);

                    // endindex already points just past this row's "<br />", so the next pass
                    // starts at the following row.
                    startindex = endindex;
                }

                // Overwrites teams.txt with every name in allteams, one per line; this is the file
                // the Load handler reads back.
                StreamWriter fout = new StreamWriter(path + @"\teams.txt", false);
                fout.AutoFlush = false;

                foreach (string team in allteams)
                {
                    fout.WriteLine(team);
                }

                fout.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("ProcessWebsiteData - " + ex.ToString());
            }
        }
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.lvSelect = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.lvSelected = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.btnGetTeams = new System.Windows.Forms.Button();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.MIOK = new System.Windows.Forms.MenuItem();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.MIOK);
            // 
            // MIOK
            // 
            this.MIOK.Text = "OK";
            this.MIOK.Click += new System.EventHandler(this.MIOK_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(176, 48);
            this.btnAdd.Size = new System.Drawing.Size(56, 32);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(176, 192);
            this.btnRemove.Size = new System.Drawing.Size(56, 32);
            this.btnRemove.Text = "Remove";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // lvSelect
            // 
            this.lvSelect.CheckBoxes = true;
            this.lvSelect.Columns.Add(this.columnHeader1);
            this.lvSelect.FullRowSelect = true;
            this.lvSelect.Location = new System.Drawing.Point(8, 32);
            this.lvSelect.Size = new System.Drawing.Size(160, 112);
            this.lvSelect.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 140;
            // 
            // lvSelected
            // 
            this.lvSelected.CheckBoxes = true;
            this.lvSelected.Columns.Add(this.columnHeader2);
            this.lvSelected.FullRowSelect = true;
            this.lvSelected.Location = new System.Drawing.Point(8, 152);
            this.lvSelected.Size = new System.Drawing.Size(160, 112);
            this.lvSelected.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Name";
            this.columnHeader2.Width = 140;
            // 
            // btnGetTeams
            // 
            this.btnGetTeams.Location = new System.Drawing.Point(8, 8);
            this.btnGetTeams.Size = new System.Drawing.Size(160, 24);
            this.btnGetTeams.Text = "Get Today\'s Teams";
            this.btnGetTeams.Click += new System.EventHandler(this.btnGetTeams_Click);
            // 
            // frmChooseTeams
            // 
            this.Controls.Add(this.btnGetTeams);
            this.Controls.Add(this.lvSelect);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.lvSelected);
            this.Menu = this.mainMenu1;
            this.Text = "Choose Teams";
            this.Load += new System.EventHandler(this.frmChooseTeams_Load);

		}
		#endregion

		/// <summary>
		/// Setting DialogResult closes the modal dialog and makes ShowDialog return OK; the
		/// configure form reads lvSelected only in that case.
		/// </summary>
		private void MIOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Moves every checked item from lvSelect to lvSelected. Removing an item from the
		/// collection being enumerated would break the foreach, so the loop is abandoned after each
		/// move and restarted. It ends when a full pass finds nothing checked. The copies are new
		/// items, so they arrive unchecked.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			bool moved = true;

			while (moved)
			{
				moved = false;

				foreach(ListViewItem nitem in lvSelect.Items)
				{
					if(nitem.Checked == true)
					{
						lvSelected.Items.Add(new ListViewItem(nitem.Text));
						lvSelect.Items.Remove(nitem);
						moved = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Mirror of btnAdd_Click: moves each checked watched team back to lvSelect, one per pass.
		/// </summary>
		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			bool moved = true;

			while (moved)
			{
				moved = false;

				foreach(ListViewItem nitem in lvSelected.Items)
				{
					if(nitem.Checked == true)
					{
						lvSelect.Items.Add(new ListViewItem(nitem.Text));
						lvSelected.Items.Remove(nitem);
						moved = true;
						break;
					}
				}
			}
		}

        /// <summary>
        /// Fills allteams from teams.txt if it exists, or otherwise from an optional download that
        /// also creates teams.txt. Then lvSelect gets each known team not in watchteams, and
        /// lvSelected gets all of watchteams.
        /// </summary>
        private void frmChooseTeams_Load(object sender, System.EventArgs e)
        {
            Application.DoEvents();
            // Location gives the directory of the executable, and teams.txt and test.txt are
            // looked for there.
            path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            StreamReader fin;
            string line;

            // Each line becomes one entry, with no trimming or duplicate check.
            if (File.Exists(path + @"\teams.txt") == true)
            {
                fin = new StreamReader(path + @"\teams.txt");

                line = fin.ReadLine();

                while (line != null)
                {
                    allteams.Add(line);

                    line = fin.ReadLine();
                }

                fin.Close();
            }
            else
            {
                DialogResult result = MessageBox.Show("No teams found, connect to the internet to pull down todays' teams?", "Download teams", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

                if (result == DialogResult.Yes)
                {
                    String dataresults;

                    if (usefile == true)
                    {
                        StreamReader sourcestream = new StreamReader(path + @"\test.txt");
                        dataresults = sourcestream.ReadToEnd();
                        sourcestream.Close();
                    }
                    else
                    {
                        dataresults = OpenStream(mainurl);
                    }

                    if (dataresults != null)
                    {
                        ProcessWebsiteData(dataresults);
                    }
                }
            }

            bool found = false;


            // The comparison is exact and case-sensitive.
            foreach (string team in allteams)
            {
                found = false;

                foreach (string cteams in watchteams)
                {
                    if (team == cteams)
                    {
                        found = true;
                    }
                }

                if (found == false)
                {
                    lvSelect.Items.Add(new ListViewItem(team));
                }
            }

            // Watched teams are listed even when allteams does not contain them.
            foreach (string team in watchteams)
            {
                lvSelected.Items.Add(new ListViewItem(team));
            }
        }

        /// <summary>
        /// On confirmation, fetches the page (or test.txt) and merges its teams into allteams and
        /// teams.txt, then rebuilds lvSelect. A failed fetch still rebuilds the list from what
        /// allteams already holds.
        /// </summary>
        private void btnGetTeams_Click(object sender, System.EventArgs e)
        {
            DialogResult result = MessageBox.Show("Are you sure you want to connect to the internet to pull down todays' teams?", "Download teams", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

            if (result == DialogResult.Yes)
            {
                String dataresults;

                if (usefile == true)
                {
                    StreamReader sourcestream = new StreamReader(path + @"\test.txt");
                    dataresults = sourcestream.ReadToEnd();
                    sourcestream.Close();
                }
                else
                {
                    dataresults = OpenStream(mainurl);
                }

                if (dataresults != null)
                {
                    ProcessWebsiteData(dataresults);
                }

                // The available list is rebuilt from allteams, leaving out the teams now in the
                // watching list, which is left as it is.
                lvSelect.Items.Clear();

                bool found = false;

                foreach (string team in allteams)
                {
                    found = false;

                    // Checked against the current lvSelected items rather than watchteams, so
                    // moves already made in this dialog are kept.
                    foreach (ListViewItem cteams in lvSelected.Items)
                    {
                        if (team == cteams.Text)
                        {
                            found = true;
                        }
                    }

                    if (found == false)
                    {
                        lvSelect.Items.Add(new ListViewItem(team));
                    }
                }
            }
        }
	}
}
