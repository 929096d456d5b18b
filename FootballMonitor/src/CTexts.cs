using System;
using System.Collections;
using System.IO;

namespace FootballMonitor
{
	/// <summary>
	/// The screens' texts, read from a file of "number|text" lines.
	/// </summary>
	public class CTexts
	{
		private Hashtable texts=new Hashtable();

		public CTexts(string file)
		{
			StreamReader sr=new StreamReader(file);
			string line=sr.ReadLine();
			while(line!=null)
			{
				int split=line.IndexOf('|');
				texts[Convert.ToInt32(line.Substring(0,split))]=line.Substring(split+1);
				line=sr.ReadLine();
			}
			sr.Close();
		}

		public string GetText(int number)
		{
			return (string)texts[number];
		}
	}
}
