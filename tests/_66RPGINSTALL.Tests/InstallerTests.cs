/*
 * xUnit tests that run the installer helpers against the real file system and registry and clean
 * up after themselves.
 */
using _66RPGINSTALL.Models;
using BrineLin;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace _66RPGINSTALL.Tests
{
	public class InstallerTests
	{
		/// <summary>
		/// The same full path that SaveEntity writes and LoadEntity reads.
		/// </summary>
		private static string CacheFile => GlobalCache.DownloadFileInfoPath + GlobalCache.DownloadFileInfoName;

		[Fact]
		public void ResumeCacheRoundTripsAndRejectsOtherContent()
		{
			try
			{
				GlobalCache.DownloadInfo = new DownloadInfo("档案：", new List<FileInfoData> { new FileInfoData { File_name = "Tool__.zip", File_md5 = "abc" } })
				{
					DownLoadPath = @"C:\Games\Tools\"
				};
				GlobalCache.SaveEntity();
				DownloadInfo loaded = GlobalCache.LoadEntity();
				Assert.Equal(@"C:\Games\Tools\", loaded.DownLoadPath);
				Assert.Equal("abc", Assert.Single(loaded.FilesInfo).File_md5);

				// Replaces the cache with a valid serialized object of the wrong type, so the as
				// cast in LoadEntity must return null; the plain text written after it covers the
				// path where deserialization throws.
				using (FileStream stream = File.Create(CacheFile))
				{
					new BinaryFormatter().Serialize(stream, new FileInfoData());
				}
				Assert.Null(GlobalCache.LoadEntity());
				File.WriteAllText(CacheFile, "not a cache");
				Assert.Null(GlobalCache.LoadEntity());
			}
			finally
			{
				// Removes the whole cache folder under AppData, not only the test file.
				GlobalCache.DeleteDir(GlobalCache.DownloadFileInfoPath);
			}
		}

		[Fact]
		public void RegistryHelperWritesAndReadsValues()
		{
			RegistryHelper helper = new RegistryHelper(@"Software\InstallerTests\Run");
			try
			{
				helper.WriteREG("VERSION", "1.2.3");
				Assert.Equal("1.2.3", helper.ReadREG("VERSION"));
				// A value that was never written reads back as null instead of throwing.
				Assert.Null(helper.ReadREG("URL Protocol"));
			}
			finally
			{
				// Deletes the parent test key; false suppresses the exception if the key is
				// already gone.
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\InstallerTests", false);
			}
		}

		[Fact]
		public void DeleteAllRemovesTheUninstallPagesKey()
		{
			new RegistryHelper(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AvgMaker_Editor", Registry.LocalMachine).WriteREG("DisplayName", "tools");
			// Points at the parent Uninstall key, so DeleteAll removes the child written above;
			// the second call then returns false because the child no longer exists.
			RegistryHelper registryHelperReg = new RegistryHelper(@"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", Registry.LocalMachine);

			Assert.True(registryHelperReg.DeleteAll("AvgMaker_Editor"));
			Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\AvgMaker_Editor"));
			Assert.False(registryHelperReg.DeleteAll("AvgMaker_Editor"));
		}

		[Fact]
		public void DeleteDirRemovesNestedFiles()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(Path.Combine(dir, "Data_OnlineInstall"));
			File.WriteAllText(Path.Combine(dir, "Data_OnlineInstall", "Tool__.zip"), "zip");

			GlobalCache.DeleteDir(dir);

			Assert.False(Directory.Exists(dir));
		}

		[Fact]
		public void DebugLogWritesIntoTheLogsFolder()
		{
			string message = "log test " + Guid.NewGuid();
			// formed as LogClass forms it: the test host's base directory may lack the trailing separator
			string logs = AppDomain.CurrentDomain.BaseDirectory + "Logs";

			LogClass.DebugLog(message);

			// Single expects exactly one Log_*.log file, so any earlier logs left in that folder
			// would fail the test; the folder is deleted afterwards.
			string[] files = Directory.GetFiles(logs, "Log_*.log");
			try
			{
				Assert.Contains(message, File.ReadAllText(Assert.Single(files)));
			}
			finally
			{
				GlobalCache.DeleteDir(logs);
			}
		}
	}
}
