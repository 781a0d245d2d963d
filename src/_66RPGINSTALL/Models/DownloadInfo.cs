/*
 * Serializable resume record that pairs a read-only label and the file list with the chosen
 * install folder, so GlobalCache can store it with BinaryFormatter.
 */
using System;
using System.Collections.Generic;

namespace _66RPGINSTALL.Models
{
	/// <summary>
	/// 断点续传的缓存：安装路径与已开始下载的文件
	/// </summary>
	[Serializable]
	public class DownloadInfo
	{
		public DownloadInfo(string label, List<FileInfoData> filesInfo)
		{
			Label = label;
			FilesInfo = filesInfo;
		}

		public string Label { get; }
		public string DownLoadPath { get; set; }
		public List<FileInfoData> FilesInfo { get; set; }
	}
}
