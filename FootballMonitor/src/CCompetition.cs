/*
 * Parses a pipe-separated line such as "Name|3|part" into a name, a number and an optional URL
 * part, and shows the name as its text.
 */
using System;

namespace FootballMonitor
{
	public class CCompetition
	{
		public string name;
		public int number;
		public string matchesurl;

		public CCompetition(string data)
		{
			string[] split=data.Split(new char[]{'|'});
			if(split.Length>=2)
			{
				number=Convert.ToInt32(split[1]); 
			}
			if(split.Length==3)
			{
				matchesurl=split[2];
			}
			else
			{
				matchesurl="";
			}
			name=split[0];
		}

		public override string ToString()
		{
			return name;
		}
	}
}
