/*
 * Shared installer state and helpers: SaveEntity writes the in-memory DownloadInfo to a binary
 * file under the user's roaming AppData, and LoadEntity reads it back so an interrupted install
 * can resume. On failure, Close logs, saves the cache, shows the message and exits. The other
 * helpers delete folders and end running copies of the main tool.
 */
using BrineLin;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace _66RPGINSTALL.Models
{
	/// <summary>
	/// 安装器的全局设置与断点续传缓存
	/// </summary>
	public static class GlobalCache
	{
		/// <summary>
		/// 可选的设置文件；存在时改用补丁下载地址
		/// </summary>
		public static readonly string SettingPath = AppDomain.CurrentDomain.BaseDirectory + "Setting.ini";

		/// <summary>
		/// 下载列表的地址
		/// </summary>
		public static string DownloadUrl { get; set; } = "http://file.download.example/online/rpg-setup.exe";

		/// <summary>
		/// Ends with a backslash, so the file name can be added by plain concatenation.
		/// </summary>
		public static readonly string DownloadFileInfoPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\OnlineInstall\\";
		public static readonly string DownloadFileInfoName = "DownloadInfo.dat";

		public static DownloadInfo DownloadInfo { get; set; }
		public static string ToolVersion { get; set; }

		public const string MainToolName = "GameTool.exe";
		public const string DotNetkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";

		/// <summary>
		/// 读取缓存文件，不是 DownloadInfo 时返回 null
		/// </summary>
		public static DownloadInfo LoadEntity()
		{
			// Any failure, such as a missing file or unreadable content, yields null; the as cast
			// also turns a stored object of another type into null.
			try
			{
				using (FileStream stream = File.OpenRead(DownloadFileInfoPath + DownloadFileInfoName))
				{
					return new BinaryFormatter().Deserialize(stream) as DownloadInfo;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static void SaveEntity()
		{
			// File.Create needs the folder to exist; CreateDirectory does nothing when it already
			// does, and any existing cache file is overwritten.
			Directory.CreateDirectory(DownloadFileInfoPath);
			using (FileStream stream = File.Create(DownloadFileInfoPath + DownloadFileInfoName))
			{
				new BinaryFormatter().Serialize(stream, DownloadInfo);
			}
		}

		public static void DeleteDir(string path)
		{
			if (Directory.Exists(path))
			{
				Directory.Delete(path, true);
			}
		}

		/// <summary>
		/// 结束正在运行的主程序，以便覆盖其文件
		/// </summary>
		public static void KillMainProcess()
		{
			// Process names carry no extension, so GameTool.exe is matched as GameTool, and every
			// matching process is killed.
			foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(MainToolName)))
			{
				process.Kill();
			}
		}

		/// <summary>
		/// 安装失败或中止：记录日志、保存缓存以便下次续传，提示后退出
		/// </summary>
		public static void Close(string message, string path)
		{
			LogClass.DebugLog(message + Environment.NewLine + path);
			// The cache is saved before exiting so the next run can resume; the process ends with
			// exit code 0 even though this is a failure path.
			SaveEntity();
			System.Windows.MessageBox.Show(message);
			Environment.Exit(0);
		}
	}
}
