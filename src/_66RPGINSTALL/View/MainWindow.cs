/*
 * Runs a WPF installer window that downloads packages from a server, unpacks them into a chosen
 * folder, then registers the result. SetupButton_Click normalises the path and calls
 * Check_DownloadPackets, which fills checkResultList, FileCount and ToolVersion; it then starts a
 * BackgroundWorker that checks each package against the cached record, downloads it if needed with
 * up to three attempts, and hands it to its own unzip worker. Each finished unzip worker
 * increments a shared count. When every package is counted, the window creates shortcuts, writes
 * registry values, deletes the temporary folder, and shows either the final page or the first
 * unzip error. The download loop adds to downloadedBytes under a lock on this, and a one-second
 * timer reads and resets it to show the speed.
 */
using _66RPGINSTALL.Models;
using ICSharpCode.SharpZipLib.Zip;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrineLin;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CheckBox = System.Windows.Controls.CheckBox;
using File = System.IO.File;
using Path = System.IO.Path;

namespace _66RPGINSTALL
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Holds every progress, count and message value that the XAML shows; the worker methods
		/// write only here and never touch controls directly.
		/// </summary>
		private readonly MainViewModel mainViewModel;
		/// <summary>
		/// 定时器。每一秒触发
		/// </summary>
		private DispatcherTimer timer;
		/// <summary>
		/// Created in SetupButton_Click with a three-second interval to drive the image carousel,
		/// and stopped once installation succeeds.
		/// </summary>
		private DispatcherTimer RollTimer;
		/// <summary>
		/// 当前图片索引
		/// </summary>
		private int ImageIndex;

		/// <summary>
		/// 用于管理所有图片的list
		/// </summary>
		private readonly List<Image> images;

		/// <summary>
		/// 从1~0的动画效果
		/// </summary>
		private readonly DoubleAnimation fadeOut =
			new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1)));

		/// <summary>
		/// 从0.5~1的动画效果
		/// </summary>
		private readonly DoubleAnimation fadeIn =
			new DoubleAnimation(0.5, 1, new Duration(TimeSpan.FromSeconds(1)));

		/// <summary>
		/// 已下载的文件总数
		/// </summary>
		private int downloadedBytes = 0;
		/// <summary>
		/// 解压路径：安装路径 + Data_Verson根目录
		/// </summary>
		private string installPath = "", installPathTemp = "";
		/// <summary>
		/// Filled by Check_DownloadPackets and null if the server request failed;
		/// DownloadPackets_DoWork walks it in server order.
		/// </summary>
		private List<FileInfoData> checkResultList;
		/// <summary>
		/// 首个解压失败的异常
		/// </summary>
		private Exception unzipError;

		public MainWindow()
		{
			mainViewModel = new MainViewModel();

			InitializeComponent();

			DataContext = mainViewModel;

			// RollImages wraps its index after 3, so this list must hold exactly four images in
			// display order.
			images = new List<Image>
			{
				RollImage1,
				RollImage2,
				RollImage3,
				RollImage4
			};

			if (File.Exists(GlobalCache.DownloadFileInfoPath + GlobalCache.DownloadFileInfoName))
			{
				// A record that did not load, or that lacks a path or a file list, is replaced by
				// an empty one, so later code can use FilesInfo without null checks.
				GlobalCache.DownloadInfo = GlobalCache.LoadEntity();
				if (GlobalCache.DownloadInfo == null
					|| string.IsNullOrEmpty(GlobalCache.DownloadInfo.DownLoadPath) || GlobalCache.DownloadInfo.FilesInfo == null)
				{
					GlobalCache.DownloadInfo = new DownloadInfo("档案：", new List<FileInfoData>());
				}
				else
				{
					// Prefills the folder box with the path saved by an earlier run.
					xpath.Text = GlobalCache.DownloadInfo.DownLoadPath;
				}
			}
			else
			{
				GlobalCache.DownloadInfo = new DownloadInfo("档案：", new List<FileInfoData>());
			}
			// The process exits whether or not the user accepts the download page, so the
			// installer never continues without the runtime.
			if (!CheckDotNetVersion())
			{
				if (MessageBox.Show("安装器需要安装 .Net Framework 4.8 的支持库。\n推荐安装到 .Net官网下载的SDK或者离线安装包，也可以使用橙光论坛提供的安装包进行安装。\n\n点击确定跳转.Net官方下载页面，取消关闭程序", "ELVERIA_Install", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
				{
					WebClass.JumpTo6RWeb(70); //跳转到Dotnet官网下载界面
				}
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// 轮播图
		/// </summary>
		void RollImages(object sender, EventArgs e)
		{
			Dispatcher.Invoke(new Action(() =>
			{
				// The post-increment fades out the current image before the index moves on; for
				// example, index 3 fades out image 3, becomes 4, resets to 0, and image 0 fades
				// in.
				images[ImageIndex++].BeginAnimation(OpacityProperty, fadeOut);
				if (ImageIndex > 3)
				{
					ImageIndex = 0;
				}
				images[ImageIndex].BeginAnimation(OpacityProperty, fadeIn);
			}));
		}

		/// <summary>
		/// 检查.Net Framework支持库版本
		/// </summary>
		/// <returns></returns>
		bool CheckDotNetVersion()
		{
			// Reads the Release value from the 32-bit view of the local machine hive under
			// GlobalCache.DotNetkey; a missing key or a non-numeric value gives false.
			using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(GlobalCache.DotNetkey))
			{
				// 528040 is the threshold this code accepts as the runtime named in the message
				// above.
				if (ndpKey?.GetValue("Release") != null && int.TryParse(ndpKey.GetValue("Release").ToString(), out int release) && release >= 528040)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// 拉取下载列表并记录文件数量与工具版本
		/// </summary>
		/// <returns></returns>
		bool Check_DownloadPackets()
		{
			checkResultList = GetDownloadInfo();

			//如果获取到可以下载的内容，则缓存
			if (checkResultList?.Count > 0)
			{
				mainViewModel.FileCount = checkResultList.Count;
				// Versions are compared as System.Version, so "2.10" ranks above "2.9"; a string
				// Version cannot parse throws, and SetupButton_Click's catch shows that exception.
				GlobalCache.ToolVersion = checkResultList.OrderByDescending(item => new Version(item.Version)).FirstOrDefault().Version;
				return true;
			}
			return false;
		}

		/// <summary>
		/// 零散下一下报文件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void DownloadPackets_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on a pool thread; ReportProgress marshals the message and percent to
			// DownloadPackets_ProgressChanged on the UI thread.
			if (sender is BackgroundWorker tempWorker)
			{
				//读取下载文件内容
				if (!Directory.Exists(installPathTemp))
				{
					Directory.CreateDirectory(installPathTemp);
				}

				foreach (FileInfoData item in checkResultList)
				{
					tempWorker.ReportProgress(0, "正在读取下载文件信息:  ");
					bool isExist = false;
					bool sizeMatches = false;
					bool md5Matches = false;

					string fileName = installPathTemp + "\\" + item.File_name;

					//存在对应的文件，先校验本地文件
					if (File.Exists(fileName))
					{
						//下载文件校验一致后，增加下载文件完成个数
						FileInfo tempFilesInfo = new FileInfo(fileName);

						// The size check uses the server's File_size; the md5 check below only
						// compares the cached record with the server, not the file's bytes.
						sizeMatches = tempFilesInfo.Length == item.File_size;

						if (GlobalCache.DownloadInfo.FilesInfo.Count > 0)
						{
							try
							{
								// Single throws when the cached list has zero or several records
								// with this name; the empty catch then leaves md5Matches false.
								md5Matches = GlobalCache.DownloadInfo.FilesInfo.Single(info_re => info_re.File_name == item.File_name)?.File_md5 == item.File_md5;
							}
							catch { }
						}

						// A package is skipped only when both checks pass; it still counts as
						// downloaded and is unpacked again below.
						if (sizeMatches && md5Matches)
						{
							mainViewModel.CurrentCount_Download++;
							isExist = true;
							e.Result = "下载完成";
						}
					}

					if (!isExist)
					{
						//修改缓存信息
						GlobalCache.DownloadInfo.FilesInfo.RemoveAll(info_re => info_re.File_name == item.File_name);
						GlobalCache.DownloadInfo.FilesInfo.Add(item);

						// The first attempt resumes from the existing bytes when md5Matches is
						// true, meaning the record matched but the size did not; failed attempts
						// clear the flag, so retries start from zero.
						for (int i = 0; i < 3; i++)
						{
							if (DownloadFile(item, tempWorker, md5Matches))
							{
								mainViewModel.CurrentCount_Download++;
								e.Result = "下载完成";
								break;
							}
							else
							{
								md5Matches = false;
								e.Result = "下载失败";
								continue; //下载失败则开启下一次循环
							}
						}
						//如果重试3次都失败则终止进程
						if (e.Result.ToString() == "下载失败")
						{
							return;
						}
					}

					//解压当前文件
					StartDecompression(item.File_name, item.File_size);
					//报告进度
					tempWorker.ReportProgress(100, "解压完成：");
				}
			}
		}

		/// <summary>
		/// 进度条显示及下载信息显示
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void DownloadPackets_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			mainViewModel.ProcessMsg = e.UserState.ToString();
			mainViewModel.DownloadProcess = e.ProgressPercentage;
		}

		void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Error is tested first because reading Result on a worker that threw raises an
			// exception; the || stops before that read.
			if (e.Error != null || e.Result.ToString() == "下载失败")
			{
				GlobalCache.Close("下载失败!\t请检查网络连接或者联系 LiMing QQ10000001", installPath);
				return;
			}
			else if (e.Result.ToString() == "下载完成")
			{
				// "下载完成" reflects only the last package handled; clearing the cached list means
				// the record saved on exit no longer describes any files.
				GlobalCache.DownloadInfo.FilesInfo.Clear();
				return;
			}
			else if (e.Result.ToString() == "停止下载")
			{
				GlobalCache.Close("停止下载", installPath);
				return;
			}
		}

		/// <summary>
		/// 拉取云端的橙光版本信息
		/// </summary>
		/// <returns></returns>
		List<FileInfoData> GetDownloadInfo()
		{
			// Stays null for any exception, a reply shorter than three bytes, a root that is not a
			// JSON object, or a status other than "1", and the caller treats all of these as a
			// connection failure.
			List<FileInfoData> result = null;
			try
			{
				using (WebClient webClient = new WebClient()
				{
					Credentials = CredentialCache.DefaultCredentials
				})
				{
					var responseBytes = webClient.DownloadData(GlobalCache.DownloadUrl);
					if (responseBytes.Length >= 3)
					{
						// The cast throws if the JSON root is an array or a value; the catch below
						// absorbs that.
						JObject responseData = (JObject)JsonConvert.DeserializeObject(Encoding.UTF8.GetString(responseBytes));
						if (responseData?.Count > 0)
						{
							if (responseData["status"]?.ToString() == "1")
							{
								result = responseData["data"].ToObject<List<FileInfoData>>();
							}
						}
					}
				}
			}
			catch (Exception)
			{

			}
			return result;
		}

		/// <summary>
		/// 当前文件下载情况
		/// </summary>
		/// <param name="fileData"></param>
		/// <param name="tempSender"></param>
		/// <param name="Md5">文件校验</param>
		/// <returns></returns>
		bool DownloadFile(FileInfoData fileData, BackgroundWorker tempSender, bool Md5 = false)
		{
			long total = 0;
			// Temporary files sit directly in installPathTemp, which has no trailing backslash, so
			// one is added here.
			string pathSpec = installPathTemp + "\\" + fileData.File_name;
			// OpenOrCreate keeps any existing partial file, so its bytes are available for
			// resuming.
			FileStream fileStream = new FileStream(pathSpec, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

			// In the resume case total starts at the bytes already on disk; for example, 512 of
			// 1024 bytes reports 50% before any request is made.
			if (File.Exists(pathSpec) && Md5)
			{
				total = fileStream.Length;
				int percent = (int)(total * 100.0 / fileData.File_size);
				tempSender.ReportProgress(percent, $"下载：{percent}%");
				fileStream.Seek(total, SeekOrigin.Current);
			}
			else
			{
				// Without the resume flag, the file is truncated so that old bytes never mix with
				// a fresh download.
				fileStream.SetLength(0);
				tempSender.ReportProgress(0, "开始下载...");
			}

			HttpWebRequest httpWebRequest = null;
			try
			{
				httpWebRequest = (HttpWebRequest)WebRequest.Create(fileData.File_url);
				httpWebRequest.ReadWriteTimeout = 60000;
				httpWebRequest.Timeout = 60000;
				//关键：实现对下载文件的断点续传的数据进行文件读写
				if (total > 0)
				{
					// Sends a Range header from the current length, so the server returns only the
					// rest of the file; the offset is cast to int.
					httpWebRequest.AddRange((int)total);    //进行断点续传
				}
				//响应初始化配置
				WebResponse res = httpWebRequest.GetResponse();
				Stream httpWebStream = res.GetResponseStream();
				byte[] buffer = new byte[4096];

				int bytesRead;
				while ((bytesRead = httpWebStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					//写入本地文件
					fileStream.Write(buffer, 0, bytesRead);
					// Each 4 KB chunk is flushed to disk, so a file interrupted mid-download keeps
					// what it received for a later resume.
					fileStream.Flush();//刷新缓存写入文件
					// Shares the lock on this with UpdateSpeed, which reads and resets the counter
					// from the UI thread.
					lock (this)//加锁
					{
						downloadedBytes += bytesRead;//计算下载速度
					}
					total += bytesRead;
					// The percentage is measured against the server's File_size, including any
					// resumed bytes counted in total.
					int percent = (int)(total * 100.0 / fileData.File_size);
					tempSender.ReportProgress(percent, $"下载：{percent}%");
				}
				total = 0;
				if (res != null)
				{
					res.Close();
				}
				return true;
			}
			catch (Exception)
			{
				// Any network or file failure returns false, and DownloadPackets_DoWork's loop
				// decides whether to retry.
				return false;
			}
			finally
			{
				// The finally block always aborts the request and closes the file, so the next
				// attempt can reopen the same path.
				if (httpWebRequest != null)
				{
					httpWebRequest.Abort();
				}
				fileStream.Flush();
				fileStream.Close();//关闭文件流
			}
		}

		/// <summary>
		/// 定时器负责显示下载速度
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateSpeed(object sender, EventArgs e)
		{
			lock (this)
			{
				// The timer ticks every second, so the bytes gathered since the last tick equal
				// bytes per second; resetting under the lock keeps a concurrent write from being
				// lost.
				mainViewModel.DownloadSpeed = downloadedBytes;
				downloadedBytes = 0;
			}
		}

		/// <summary>
		/// 开启解压线程
		/// </summary>
		/// <param name="file_name"></param>
		/// <param name="file_size"></param>
		void StartDecompression(string file_name, int file_size)
		{
			//告知用户正在解压
			BackgroundWorker unzipWorker = new BackgroundWorker
			{
				WorkerReportsProgress = true,
				WorkerSupportsCancellation = true
			};
			unzipWorker.DoWork += UnzipWorker_DoWork;
			unzipWorker.ProgressChanged += UnzipWorker_ProgressChanged;
			unzipWorker.RunWorkerCompleted += UnzipWorker_RunWorkerCompleted;
			// The file name and size travel as a tuple in Argument and are unpacked again in
			// UnzipWorker_DoWork.
			unzipWorker.RunWorkerAsync((file_name, file_size));
		}

		/// <summary>
		/// 执行解压缩文件方法
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void UnzipWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (sender is BackgroundWorker tempWorker)
			{
				try
				{
					tempWorker.ReportProgress(0, "等待解压...");
					UnZipFile(((string, int))e.Argument, tempWorker);
					tempWorker.ReportProgress(100, "解压完成");
				}
				catch (Exception ex)
				{
					// Storing the exception in Result, rather than letting it escape, keeps the
					// failure out of e.Error and still lets the completion handler count this
					// package.
					e.Result = ex;
				}
			}
		}

		/// <summary>
		/// 解压缩进度
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void UnzipWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Several unzip workers can run at once, so the bar shows whichever one reported last.
			mainViewModel.InstallProcess = e.ProgressPercentage;
		}

		/// <summary>
		/// 执行解压缩完成后
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void UnzipWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Completions arrive on the UI thread; the lock is the same one used for
			// downloadedBytes.
			lock (this)
			{
				mainViewModel.CurrentCount_Install++;
				// ?? keeps only the first failure; later exceptions are dropped.
				unzipError = unzipError ?? e.Result as Exception;
			}

			// Failed packages count too, so finalisation runs once every package has been
			// attempted, even if some failed.
			if (mainViewModel.CurrentCount_Install >= mainViewModel.FileCount)
			{
				//关闭计时器
				timer.Stop();

				//创建快捷方式
				CreateShortcut();
				
				//注册文件
				WriteRegistry();

				//删除临时文件
				GlobalCache.DeleteDir(installPathTemp);

				// With an error, shortcuts and registry values are still written before the window
				// closes with the message.
				if (unzipError is Exception ex)
				{
					GlobalCache.Close(ex.Message, installPath);
				}
				else
				{
					RollTimer.Stop();

					// Swaps from the progress page to the completion page.
					Dispatcher.Invoke(new Action(() =>
					 {
						 SecondGrid.Visibility = Visibility.Hidden;
						 ThirdGrid.Visibility = Visibility.Visible;
					 }));
				}
			}
		}

		/// <summary>
		/// 解压缩文件
		/// </summary>
		/// <param name="fileinfo"></param>
		/// <param name="tempWorker"></param>
		public void UnZipFile((string, int) fileinfo, BackgroundWorker tempWorker)
		{
			using (ZipInputStream zis = new ZipInputStream(File.OpenRead(installPathTemp + "\\" + fileinfo.Item1)))
			{
				ZipEntry zipEntry;
				int nDataRead = 0;
				// The name is split on '_' and must have at least two underscores; for example
				// "A__x" gives ["A","","x"], so extraction goes to installPath + ToolVersion +
				// "\", and an empty third part adds "A\" as well.
				string[] nameParts = fileinfo.Item1.Split('_');
				string unZip_path = installPath;

				if (nameParts[1] == "")
				{
					unZip_path = unZip_path + GlobalCache.ToolVersion + "\\";
				}

				if (nameParts[2] == "")
				{
					unZip_path = unZip_path + nameParts[0] + "\\";
				}

				while ((zipEntry = zis.GetNextEntry()) != null)
				{
					string fileName = Path.GetDirectoryName(zipEntry.Name) + "\\" + Path.GetFileName(zipEntry.Name);
					// Removes a leading top-level folder named like the first name part, plus its
					// separator, so the archive's own root folder is not repeated under the
					// target.
					fileName = fileName.StartsWith(nameParts[0]) ? fileName.Substring(nameParts[0].Length + 1) : fileName;
					// Entries with no name or ending in a separator are directory entries and
					// produce no file.
					if (fileName != "" && !fileName.EndsWith("\\"))
					{
						string pathName = unZip_path + fileName;
						// Entries that resolve outside the extraction folder, for example through
						// "..", are skipped without raising an error.
						if (!IsInsideFolder(unZip_path, pathName))
						{
							continue;
						}
						if (!Directory.Exists(Path.GetDirectoryName(pathName)))
						{
							Directory.CreateDirectory(Path.GetDirectoryName(pathName));
						}
						using (FileStream fileWriter = File.Create(pathName))
						{
							while (true)
							{
								byte[] data = new byte[4096];
								int bytesRead = zis.Read(data, 0, data.Length);
								if (bytesRead <= 0)
								{
									break;
								}
								fileWriter.Write(data, 0, bytesRead);
								nDataRead += bytesRead;
								// nDataRead counts uncompressed bytes across the whole archive,
								// while Item2 is the downloaded archive size, so this ratio is not
								// bounded by 100.
								tempWorker.ReportProgress(((int)((nDataRead * 100.0) / fileinfo.Item2)), "解压中...");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// 判断解压目标是否位于解压目录之下
		/// </summary>
		/// <param name="baseFolder"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		private static bool IsInsideFolder(string baseFolder, string path)
		{
			string fullBase = Path.GetFullPath(baseFolder);
			string fullPath = Path.GetFullPath(path);
			// GetFullPath resolves ".." and mixed separators before the prefix comparison, which
			// ignores case in the way Windows paths do.
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// 在开始菜单、桌面生成快捷方式
		/// </summary>
		void CreateShortcut()
		{
			string myStartMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
			string myDesktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			// Shortcuts point into the versioned folder where UnZipFile places packages whose
			// second name part is empty.
			string targetPath = installPath + GlobalCache.ToolVersion;
			WshShell shell = new WshShell();
			// 在指定目录下创建快捷方式
			IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(myDesktop + @"\66RPG工具箱.LNK");
			shortcut.WorkingDirectory = targetPath;//工作目录
			shortcut.TargetPath = targetPath + @"\" + GlobalCache.MainToolName;//目标路径
			shortcut.WindowStyle = 1;
			shortcut.Save();

			// The start menu shortcut's name includes the current year, and it is saved only after
			// the folder steps below.
			IWshShortcut startMenuShortcut = (IWshShortcut)shell.CreateShortcut(string.Format(@"{0}\{1}桌面工具包.LNK", myStartMenu, DateTime.Now.Year));
			startMenuShortcut.WorkingDirectory = targetPath;//工作目录
			startMenuShortcut.TargetPath = targetPath + @"\" + GlobalCache.MainToolName;//目标路径
			startMenuShortcut.WindowStyle = 1;

			if (Directory.Exists(myStartMenu + @"\66RPG桌面工具"))
			{
				Directory.Delete(myStartMenu + @"\66RPG桌面工具", true);//删除第三方文件夹
			}

			// Creates the year-named folder that holds the help shortcut written below.
			if (!Directory.Exists(string.Format(@"{0}\{1}工具", myStartMenu, DateTime.Now.Year)))
			{
				Directory.CreateDirectory(string.Format(@"{0}\{1}工具", myStartMenu, DateTime.Now.Year));
			}
			startMenuShortcut.Save();

			//帮助文件
			IWshShortcut helpShortcut = (IWshShortcut)shell.CreateShortcut(string.Format(@"{0}\{1}工具\GM_Doc_2.5帮助文件.LNK", myStartMenu, DateTime.Now.Year));
			helpShortcut.WorkingDirectory = installPath;//工作目录
			// The help shortcut points at a .lnk file inside the unpacked Data_Sever folder and
			// uses that same file as its icon.
			helpShortcut.TargetPath = installPath + "Data_Sever\\TALRIFENDoc_Sever.lnk";//目标路径
			helpShortcut.WindowStyle = 1;
			helpShortcut.IconLocation = helpShortcut.TargetPath; //快捷键的图标
			helpShortcut.Save();
		}

		/// <summary>
		/// 写入必备的注册表
		/// </summary>
		void WriteRegistry()
		{
			try
			{
				// A RegistryHelper under the Run path; any file in Data_Sever whose name contains
				// "64Doc_Tools" is written there as a startup entry with an enable flag.
				RegistryHelper winHelper = new RegistryHelper(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
				if (winHelper != null)
				{
					foreach (string item in Directory.GetFileSystemEntries(installPath + @"Data_Sever"))
					{
						FileInfo fileInfo = new FileInfo(item);
						if (fileInfo.Name.Contains("64Doc_Tools"))//网上2.5工具帮助器
						{
							winHelper.WriteREG("GMDOC&TOOLS", fileInfo.FullName);
							winHelper.WriteREG("GMDOC&TOOLS_enable", "1");
						}
					}
				}

				//64rpg文件的解析
				string _key = @"SOFTWARE\Classes\talrifen";
				winHelper = new RegistryHelper(_key);
				if (winHelper != null)
				{
					// The empty URL Protocol value is created only when it is absent, so an
					// existing value is left untouched.
					if (winHelper.ReadREG("URL Protocol") == null)
					{
						byte[] emptyValue = new byte[0];
						winHelper.WriteREG("URL Protocol", emptyValue, RegistryValueKind.None);
					}
				}
				//橙光注册表
				//启动工具包
				_key = @"SOFTWARE\Classes\Applications\" + GlobalCache.MainToolName + @"\shell\open\command";
				winHelper = new RegistryHelper(_key, Registry.LocalMachine);
				// Writes the default value of the open command, so the tool starts with the passed
				// URL substituted for %1.
				winHelper.WriteREG("", "\"" + installPath + GlobalCache.ToolVersion + "\\" + GlobalCache.MainToolName + "\" -startFormURL \"%1\"");

				//启动橙光游戏引擎
				_key = @"SOFTWARE\Classes\Applications\GameClient.exe\shell\open\command";
				winHelper = new RegistryHelper(_key, Registry.LocalMachine);
				winHelper.WriteREG("", "\"" + installPath + "\\GameClient.exe" + "\" -startFormURL \"%1\"");

				//启动器数据注册表
				_key = @"SOFTWARE\ELVERIA";
				winHelper = new RegistryHelper(_key, Registry.LocalMachine);
				if (winHelper != null)
				{
					winHelper.WriteREG("APK_Path", "橙光工具");
					winHelper.WriteREG("VERSION", GlobalCache.ToolVersion);
					winHelper.WriteREG("ELVERIA_PATH", installPath + "GameTool.exe");
					winHelper.WriteREG("APK_PATH_ALL", "橙光工具");
					winHelper.WriteREG("APP_UNIT_PATH", installPath + "Data_Sever\\TALRIFENDoc_Sever.lnk");
					winHelper.WriteREG("DOC_DATA_PATH", installPath);
				}
			}
			catch (Exception e)
			{
				// Any exception ends all remaining registry writes; it is only logged, and
				// installation still counts as complete.
				LogClass.DebugLog(e.Message + Environment.NewLine + e.StackTrace);
			}
		}

		private void Window_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				DragMove();
			}
		}

		/// <summary>
		/// 设置下载位置
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ReviewButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
			{
				SelectedPath = xpath.Text
			};
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string selectedPath = dialog.SelectedPath;
				// For example, "D:\Games" becomes "D:\Games\66RPG工具箱" with no trailing backslash;
				// SetupButton_Click adds that later.
				if (!selectedPath.EndsWith(@"\"))
				{
					selectedPath += @"\";
				}
				if (!selectedPath.EndsWith(@"66RPG工具箱\"))
				{
					selectedPath += "66RPG工具箱";
				}
				xpath.Text = selectedPath;
			}
		}

		/// <summary>
		/// 安装程序
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SetupButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			try
			{
				// Relative paths are rejected. A rooted path is normalised to end with the
				// "66RPG工具箱\" folder and created before any download starts.
				if (Path.IsPathRooted(xpath.Text))
				{
					installPath = Path.GetFullPath(xpath.Text);
					if (!installPath.EndsWith(@"\"))
					{
						installPath += @"\";
					}
					if (!installPath.EndsWith(@"66RPG工具箱\"))
					{
						installPath += @"66RPG工具箱\";
					}
					if (!Directory.Exists(installPath))
					{
						Directory.CreateDirectory(installPath);
					}
					GlobalCache.DownloadInfo.DownLoadPath = installPath;
					// installPath ends with a backslash here, so the temporary folder sits inside
					// the install folder.
					installPathTemp = installPath + "Data_OnlineInstall";
					// Must run before the worker starts, because it sets checkResultList,
					// FileCount and ToolVersion, which the download and unzip code read.
					if (Check_DownloadPackets())
					{
						//开启计时器
						timer = new DispatcherTimer
						{
							Interval = TimeSpan.FromSeconds(1)
						};
						timer.Tick += UpdateSpeed;
						timer.Start();

						// Stops the running tool process before its files are replaced.
						GlobalCache.KillMainProcess();

						BackgroundWorker worker = new BackgroundWorker
						{
							WorkerReportsProgress = true,
							WorkerSupportsCancellation = true
						};
						worker.DoWork += DownloadPackets_DoWork;
						worker.ProgressChanged += DownloadPackets_ProgressChanged;
						worker.RunWorkerCompleted += DownloadWorker_RunWorkerCompleted;
						worker.RunWorkerAsync();

						FirstGrid.Visibility = Visibility.Hidden;
						SecondGrid.Visibility = Visibility.Visible;

						RollTimer = new DispatcherTimer()
						{
							Interval = TimeSpan.FromSeconds(3)
						};
						RollTimer.Tick += RollImages;
						RollTimer.Start();
					}
					else
					{
						MessageBox.Show(@"服务器连接失败/或者网络故障，请关闭程序重试");
					}
				}
				else
				{
					MessageBox.Show(@"路径错误！");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// 成功安装界面点击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CompleteButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			// Saves the cached download record before closing; the tool is then started from the
			// versioned folder that the shortcuts also point at.
			GlobalCache.SaveEntity();
			Close();
			if ((bool)StartCheckBox.IsChecked)
			{
				Process.Start(installPath + GlobalCache.ToolVersion + @"\" + GlobalCache.MainToolName);
			}
		}

		/// <summary>
		/// 取消安装
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			// Saves the cached record so that a later run can resume partial downloads through the
			// md5 comparison in DownloadPackets_DoWork.
			GlobalCache.SaveEntity();
			Close();
		}

		/// <summary>
		/// 隐藏安装器窗口
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MinButton_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			WindowState = WindowState.Minimized;
		}

		private void HelpLink_Click(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			WebClass.JumpTo6RWeb(302);
		}
	}
}
