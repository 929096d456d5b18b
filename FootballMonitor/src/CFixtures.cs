/*
 * Downloads one competition's HTML match page, pulls out each match row, writes it to a
 * per-competition file beside the executing assembly and adds a CMatch to the public matches list.
 * All of the work runs inside the constructor. It opens the writer and fetches the page through
 * OpenStream. ProcessData then cuts the page into tables, ProcessTable cuts each table into rows,
 * RemoveTagData flattens each row to pipe-separated cell text, and ProcessMatch parses that text.
 * The writer is shared state and is open only while the constructor runs. Each stage catches its
 * own exceptions and shows a message box, so a failure stops only the stage it happens in.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Net;
using System.Windows.Forms;
using FootballMonitorService;

namespace FootballMonitor
{
	public class CFixtures
	{
		/// <summary>
		/// Holds one CMatch per row that parsed fully, in page order.
		/// </summary>
		public ArrayList matches=new ArrayList();

		private StreamWriter sw;

		private CCompetition comp;

		private string path;

		public CFixtures(CCompetition comp)
		{
			path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			this.comp=comp;
			// The file name is path + "\lg" + number + ".mat", so number 3 gives lg3.mat in the
			// assembly folder. An existing file of that name is overwritten on each construction.
			sw=new StreamWriter(path+@"\lg"+this.comp.number+".mat");
			// Each line reaches the file as soon as it is written, so rows written before a later
			// failure stay in the file.
			sw.AutoFlush=true;
			LoadWebsiteData("http://www.leagueday.com/allmatches.asp?league="+this.comp.matchesurl);
			// Reached even when the download or parsing fails, because LoadWebsiteData catches
			// everything.
			sw.Close();
		}

		private void LoadWebsiteData(string url)
		{
			try
			{
				string data=OpenStream(url); 
				if(data!=null)
				{
					ProcessData(data);
				}
			}
			catch(Exception e)
			{
				MessageBox.Show("LoadWebsiteData - "+e.ToString());
			}
		}
		
		/// <summary>
		/// Returns the whole response body as text. It returns null when no stream was obtained or
		/// reading failed.
		/// </summary>
		private string OpenStream(string url)
		{
			try
			{
				string data=null;
				Stream stream=null;

				HttpWebRequest wr=(HttpWebRequest)WebRequest.Create(url);
				// 20 seconds expressed in milliseconds, which is 20000.
				wr.Timeout=(int)new TimeSpan(0,0,20).TotalMilliseconds;
				wr.KeepAlive=false;
				wr.ProtocolVersion=System.Net.HttpVersion.Version10;

				try
				{
					stream=wr.GetResponse().GetResponseStream();
				}
				catch (WebException e)
				{
					if(e.Status==System.Net.WebExceptionStatus.ProtocolError)
					{
						MessageBox.Show("ERROR RESPONSE");
						// For an HTTP error status, the server's error body is still read and
						// returned, so it goes on to ProcessData like a normal page.
						stream=e.Response.GetResponseStream();
					}
					else if(e.Status==System.Net.WebExceptionStatus.ConnectFailure)
					{
						MessageBox.Show("CONNECTION ERROR");
					}
					else if(e.Status==System.Net.WebExceptionStatus.Timeout)
					{
						MessageBox.Show("TIMEOUT");
					}
					else if(e.Status==System.Net.WebExceptionStatus.ReceiveFailure)
					{
						MessageBox.Show("RECEIVEFAILURE");
					}
					else if(e.Status==System.Net.WebExceptionStatus.NameResolutionFailure)
					{
						MessageBox.Show("RECEIVEFAILURE");
					}
					else 
					{
						MessageBox.Show("OpenStream3 - "+e.ToString());
					}
				}
				// For the other failure kinds, stream is still null, so null is returned and the
				// caller skips parsing.
				if(stream!=null)
				{
					try
					{
						StreamReader reader=new StreamReader(stream);
						reader=new StreamReader(stream);
						data=reader.ReadToEnd();
						reader.Close();
					}
					catch(Exception e)
					{
						MessageBox.Show("OpenStream1 - "+e.ToString());					
					}
				}
				return data;
			}
			catch(Exception e)
			{
				MessageBox.Show("OpenStream2 - \n"+e.ToString());
			}

			return null;
		}

		private void ProcessData(string data)
		{
			try
			{
				int start=0;
				int end=0;
				while(true)
				{
					// The search starts from the previous table's end, so each table is handed on
					// only once.
					start=data.IndexOf("<table cellspacing='0' cellpadding='3' class='statnowidth' width='94%'>",end);
					if(start==-1)
					{
						break;
					}
					end=data.IndexOf("</table>",start);
					ProcessTable(data.Substring(start,end-start));
				}
			}
			catch(Exception e)
			{
				MessageBox.Show("ProcessData - "+e.ToString());
			}
		}

		private void ProcessTable(string data)
		{
			try
			{
				int start=0;
				int end=0;
				// Removes non-breaking-space entities first, so that cells holding only that
				// entity become empty and RemoveTagData drops them.
				data=data.Replace("&nbsp;","");
				while(true)
				{
					// Matched by prefix, so any row class that starts with "trow" is taken.
					start=data.IndexOf("<tr class='trow",end);
					if(start==-1)
					{
						break;
					}
					end=data.IndexOf("</tr>",start);
					string row=this.RemoveTagData(data.Substring(start,end-start));
					ProcessMatch(row);	
				}
			}
			catch(Exception e)
			{
				MessageBox.Show("ProcessTable - "+e.ToString());
			}
		}

		/// <summary>
		/// Expects "date|home|away|score" from RemoveTagData. For example, "1/2/2007|A|B|2 - 1|"
		/// splits the score into "2 " and " 1" and gives homescore 2 and awayscore 1.
		/// </summary>
		private void ProcessMatch(string match)
		{
			try
			{
				string[] fields=match.Split(new char[]{'|'});

				string date=fields[0];
				string[] result=fields[3].Split(new char[]{'-'});

				string hometeam=fields[1];
				string awayteam=fields[2];

				int homescore;
				int awayscore;

				// -1 stands for an unknown score. It is used for "pp.", for a score field with no
				// dash such as "v", and for an empty side of the dash.
				if(result[0]=="pp." || result.Length==1)
				{
					homescore=-1;
					awayscore=-1;
				}
				else
				{
					if(result[0].Trim()=="")
					{
						homescore=-1;
					}
					else
					{
						homescore=Convert.ToInt32(result[0].Trim());
					}
					if(result[1].Trim()=="")
					{
						awayscore=-1;
					}
					else
					{
						awayscore=Convert.ToInt32(result[1].Trim());
					}
				}

				// The file line keeps the pipe layout but holds the parsed numbers, for example
				// date|A|B|2|1.
				sw.WriteLine(date+"|"+hometeam+"|"+awayteam+"|"+homescore+"|"+awayscore);		

				// The row is already in the file at this point. A date that DateTime.Parse rejects
				// under the current culture therefore leaves the row in the file but keeps it out
				// of matches.
				CMatch m=new CMatch(DateTime.Parse(date),comp.name,hometeam,awayteam,homescore,awayscore);
				matches.Add(m);
			}
			catch(Exception e)
			{
				MessageBox.Show("ProcessMatch - \r\n"+ match +"\r\n"+e.ToString());
			}
		}

		/// <summary>
		/// Strips the tags and joins the trimmed text between them, putting '|' after each piece
		/// that is followed by a tag. For example, "&lt;td&gt;1/1&lt;/td&gt;&lt;td&gt;A&lt;/td&gt;"
		/// gives "1/1|A|". Pieces that are only whitespace are skipped.
		/// </summary>
		private string RemoveTagData(string data)
		{
			try
			{
				string returndata="";

				int pos=0;

				while(true)
				{
					pos=data.IndexOf("<");
					if(pos==-1)
					{
						returndata+=data.Trim();
						return returndata;
					}

					if(pos>0)
					{
						if(data.Substring(0,pos).Trim()!="")
						{
							returndata+=data.Substring(0,pos).Trim()+"|";
						}
						data=data.Substring(pos);
					}

					pos=data.IndexOf(">");
					// A tag with no closing '>' ends the scan, and the text collected so far is
					// returned.
					if(pos==-1)
					{
						return returndata;
					}

					if(pos>0)
					{
						data=data.Substring(pos+1);
					}
				}
			}
			catch(Exception e)
			{
				MessageBox.Show("RemoveTagData - "+e.ToString());
			}
			return "";
		}
	}
}
