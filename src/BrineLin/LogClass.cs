/*
 * Appends messages to one log file per run under the application's Logs folder, dropping a message
 * when a probe open fails or the write throws.
 */
using System;
using System.IO;
using System.Text;

namespace BrineLin
{
	public class LogClass
	{
		private static LogType logLevel = LogType.error;

		/// <summary>
		/// Set once at type initialization, so one run writes to one file.
		/// </summary>
		private static readonly string sStartTime = DateTime.Now.ToString("yyyy年MM月dd日-HH时mm分ss秒");

		public static void DebugLog(string Mes)
		{
			// The default level error passes this check.
			if (logLevel > LogType.error)
			{
				return;
			}
			string logFolder = AppDomain.CurrentDomain.BaseDirectory + "Logs";
			if (!Directory.Exists(logFolder))
			{
				Directory.CreateDirectory(logFolder);
			}
			string logFile = $"{logFolder}\\Log_{sStartTime}.log";
			if (IsFileInUse(logFile))
			{
				return;
			}
			try
			{
				using (StreamWriter streamWriter = new StreamWriter(logFile, append: true, Encoding.Default))
				{
					streamWriter.WriteLine(Mes + "\r\n");
					streamWriter.Flush();
					streamWriter.Close();
					streamWriter.Dispose();
				}
			}
			catch (Exception)
			{
			}
		}

		public static bool IsFileInUse(string fileName)
		{
			bool result = true;
			FileStream fileStream = null;
			try
			{
				// OpenOrCreate makes an empty file if missing; any exception counts as in use.
				fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
				result = false;
			}
			catch
			{
				result = true;
			}
			finally
			{
				fileStream?.Close();
			}
			return result;
		}
	}
}
