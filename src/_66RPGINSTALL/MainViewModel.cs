/*
 * Holds the installer's progress values for the window to bind to; each property setter stores its
 * value through Set, which raises PropertyChanged with that property's name so bound controls
 * refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace _66RPGINSTALL
{
	/// <summary>
	/// 安装进度，绑定到 MainWindow.xaml
	/// </summary>
	public class MainViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private string processMsg;
		private int downloadSpeed, currentCount_Download, currentCount_Install, fileCount, downloadProcess, installProcess;

		public string ProcessMsg { get => processMsg; set => Set(ref processMsg, value); }
		public int DownloadSpeed { get => downloadSpeed; set => Set(ref downloadSpeed, value); }
		public int CurrentCount_Download { get => currentCount_Download; set => Set(ref currentCount_Download, value); }
		public int CurrentCount_Install { get => currentCount_Install; set => Set(ref currentCount_Install, value); }
		public int FileCount { get => fileCount; set => Set(ref fileCount, value); }
		public int DownloadProcess { get => downloadProcess; set => Set(ref downloadProcess, value); }
		public int InstallProcess { get => installProcess; set => Set(ref installProcess, value); }

		/// <summary>
		/// CallerMemberName fills name with the calling property, such as ProcessMsg; the event
		/// fires on every assignment, even when the value is unchanged, and nothing happens when no
		/// handler is subscribed.
		/// </summary>
		private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
