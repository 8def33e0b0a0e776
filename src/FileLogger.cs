using System;
using System.IO;
using System.Windows.Forms;

namespace PowerMeterApp
{
	/// <summary>
	/// Provide an event logging mechanism for debugging
	/// purpose.
	/// </summary>
	internal class FileLogger
	{
		#region Constant
		private const string fName = "event.log";
		private const short NUM_LOG_DAYS = 15;
		private const string RENDALOR_CAPTION = "Rendalor Power Meter";

		#endregion
		#region Data members
		private static string addInfo;
		private static string currPath = Application.StartupPath;
		private static StreamWriter Logger;
		private	static bool LogFileUpToDate = false;
		#endregion
		#region Methods
		/// <summary>
		/// Log a string to file.
		/// </summary>
		/// <param name="statement">Text to be logged.</param>
		/// <param name="serialNumber">serial number of the core.</param>
		public static void LogStatement(string statement, string serialNumber)
		{
			try
			{
				// The age check runs once per process, before the first write, so an old log is
				// removed before any new entries are added.
				if(!LogFileUpToDate)
				{
					DeleteFileIfOld();
					LogFileUpToDate = true;
				}
				// NEW_APPLICATION writes the session header line starting with '#', which
				// DeleteFileIfOld searches for.
				if(statement != "NEW_APPLICATION")
				{
					Logger = new StreamWriter(currPath + "\\" + fName, true);
					// If has CR-LF already don't add it.
					if( statement.EndsWith("\r\n"))
						Logger.Write(DateTime.Now+"\t"+serialNumber+"\t"+statement);
					else
						// Append next to current line.
						Logger.Write(DateTime.Now+"\t"+serialNumber+"\t"+statement+"\r\n");
				}
				else
				{
					// The header has the form "# <date> <time>" so that splitting on spaces leaves
					// the date at index 1.
					addInfo = "\r\n=====================\r\n# " + DateTime.Now;
					Logger = new StreamWriter(currPath + "\\" + fName, true);
					Logger.WriteLine(addInfo + "\t" + statement);
				}
				// The file is reopened and closed on every call so that each entry reaches disk.
				Logger.Close(); //flush the content to file.
				Logger.Dispose();
				Logger = null;
			}
			catch
			{
				// An entry that cannot be written is dropped, and the file is let go.
				if(Logger != null)
				{
					try{ Logger.Dispose(); } catch{}
					Logger = null;
				}
			}
		}				
		#endregion


		private static void DeleteFileIfOld()
		{
			StreamReader Reader = null;
			bool found= false;
			string[] dateStr;
			DateTime timestamp;
			TimeSpan getDays;
			try
			{
				if(File.Exists(currPath + "\\" + fName))
				{
					Reader = new StreamReader(currPath + "\\" + fName);
					string str = Reader.ReadLine();
					while(!found && str != null)
					{
						if(str.Length>0 && str[0] == '#')
						{
							dateStr = str.Split(' ');
							timestamp = DateTime.Parse(dateStr[1]);
							getDays = DateTime.Now.Date - timestamp.Date;
							// Only whole dates count: with a header on the 1st, the 16th gives 15
							// days and keeps the file, while the 17th gives 16 and deletes it.
							if(getDays.Days > NUM_LOG_DAYS)
							{
								// Delete the file.
								Reader.Close();
								Reader.Dispose();
								File.Delete(currPath + "\\" + fName);
								return;
							}
							// Only the first session header is checked.
							found = true;
						}

						str = Reader.ReadLine();
					}
					Reader.Close();
					Reader.Dispose();
				}				
			}
			catch(Exception)
			{
				// Whatever fails here, such as a header date that does not parse, the file is let go.
				if(Reader != null)
					Reader.Close();
			}
		}
	}
}
