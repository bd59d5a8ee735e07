using System;
using System.IO;

namespace Node.DEAdapter.IO
{
	/// <summary>
	/// Appends lines to one log file and can empty it once it reaches a size limit in whole
	/// megabytes.
	/// </summary>
	[Serializable]
	public class ClsLogWriter
	{
		private FileInfo eftFileInfo;
		private int fileSize = 0;
		private string fileName = "";
		
		public ClsLogWriter()
		{
		}

		public ClsLogWriter(String strLogFileName)
		{
			// A blank or null name gives a writer with no file, and EftAppend returns false.
			if( (strLogFileName ?? "").Trim() != "")
				eftFileInfo = new FileInfo(strLogFileName);
			
			fileName=strLogFileName;
		}
		public void EftSetLogFileName(String strLogFileName)
		{
			// A blank or null name leaves the earlier file and its name in place.
			if( ( strLogFileName ?? "").Trim()!="")
			{
				eftFileInfo = new FileInfo(strLogFileName);
				fileName=strLogFileName;
			}
		}
		// size in mb. if file is exceed, then delete file first
		public void EftSetFileSize(int size)
		{
			fileSize=size;
		}

		public bool EftAppend(String strMessage)
		{
			bool retFlag;
			StreamWriter sw = null;

			try
			{
				// AppendText runs before the null check, so a missing file info throws here and is
				// caught as a failure. The else branch is never reached from here.
				sw = eftFileInfo.AppendText();
				if(eftFileInfo != null)
				{
					//fileSize in MB
					//file size >= fileSize then clean the contents
					if(fileSize>0){
						eftFileInfo.Refresh();
						// Integer division by 1048576 rounds down to whole MB. For example, a 3.9
						// MB file counts as 3, so a cap of 4 is reached only at 4 MB.
						long currentsize = eftFileInfo.Length/1048576;
						if(currentsize>= fileSize){
							// The writer must be closed before Delete, because an open handle
							// would make the delete fail.
							sw.Close();
							sw=null;
							eftFileInfo.Delete();
							eftFileInfo = null;
							if(fileName != "")
								eftFileInfo = new FileInfo(fileName);
							sw = eftFileInfo.AppendText();
						}
					}
					
					sw.WriteLine(strMessage.ToCharArray());
					sw.Flush();

					retFlag = true;
				}
				else
				{
					retFlag = false;
				}
			}
			catch(Exception)
			{
				retFlag = false;
				// Errors are swallowed because logging failures must not break the caller. Only
				// the false result reports them.
			}
			finally
			{
				if(sw != null) sw.Close();
				sw = null;
			}
			return retFlag;
		}
	}
}
