/*
 * Opens the page for an id in the default handler by appending the number to the base URL, so id
 * 302 gives the base followed by 302.
 */
using System.Diagnostics;

namespace _66RPGINSTALL.Models
{
	public static class WebClass
	{
		private const string BaseUrl = "http://file.download.example/page/";

		/// <summary>
		/// 在默认浏览器中打开页面（70：.Net 下载页，302：帮助）
		/// </summary>
		public static void JumpTo6RWeb(int id)
		{
			Process.Start(BaseUrl + id);
		}
	}
}
