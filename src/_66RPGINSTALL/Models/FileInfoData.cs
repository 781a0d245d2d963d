/*
 * One download-list entry (name, size, MD5, URL, version), marked Serializable so it can be stored
 * inside DownloadInfo.
 */
using System;

namespace _66RPGINSTALL.Models
{
	/// <summary>
	/// 服务器下载列表中的一个文件
	/// </summary>
	[Serializable]
	public class FileInfoData
	{
		public string File_name { get; set; }
		public int File_size { get; set; }
		public string File_md5 { get; set; }
		public string File_url { get; set; }
		public string Version { get; set; }
	}
}
