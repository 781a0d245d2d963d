// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which does not
// exist where there is no COM. Only the members that the installer calls are here; a
// shortcut is saved as a text file that lists its fields.
using System.IO;

namespace IWshRuntimeLibrary
{
	public interface IWshShortcut
	{
		string WorkingDirectory { get; set; }
		string TargetPath { get; set; }
		int WindowStyle { get; set; }
		string IconLocation { get; set; }
		void Save();
	}

	public class WshShell
	{
		public object CreateShortcut(string PathLink)
		{
			return new Shortcut(PathLink);
		}

		private class Shortcut : IWshShortcut
		{
			private readonly string pathLink;

			public Shortcut(string pathLink)
			{
				this.pathLink = pathLink;
			}

			public string WorkingDirectory { get; set; }
			public string TargetPath { get; set; }
			public int WindowStyle { get; set; }
			public string IconLocation { get; set; }

			/// <summary>
			/// Fails with DirectoryNotFoundException when the shortcut's folder does not exist.
			/// </summary>
			public void Save()
			{
				File.WriteAllLines(pathLink, new[]
				{
					"TargetPath=" + TargetPath,
					"WorkingDirectory=" + WorkingDirectory,
					"WindowStyle=" + WindowStyle,
					"IconLocation=" + IconLocation
				});
			}
		}
	}
}
