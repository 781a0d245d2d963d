/*
 * Wraps reads, writes and tree deletion for one registry subkey under a root that defaults to
 * HKEY_CURRENT_USER; each call opens and disposes its own key handle.
 */
using Microsoft.Win32;

namespace _66RPGINSTALL.Models
{
	/// <summary>
	/// 读写 root 下 subKey 的注册表值
	/// </summary>
	public class RegistryHelper
	{
		private readonly string subKey;
		private readonly RegistryKey root;

		public RegistryHelper(string subKey, RegistryKey root = null)
		{
			this.subKey = subKey;
			this.root = root ?? Registry.CurrentUser;
		}

		public void WriteREG(string name, string value)
		{
			using (RegistryKey key = root.CreateSubKey(subKey))
			{
				key.SetValue(name, value);
			}
		}

		public void WriteREG(string name, byte[] value, RegistryValueKind kind)
		{
			using (RegistryKey key = root.CreateSubKey(subKey))
			{
				key.SetValue(name, value, kind);
			}
		}

		public object ReadREG(string name)
		{
			using (RegistryKey key = root.OpenSubKey(subKey))
			{
				// Returns null when either the subkey or the value is missing.
				return key?.GetValue(name);
			}
		}

		/// <summary>
		/// 删除子项 name 及其下所有内容；不存在时返回 false
		/// </summary>
		public bool DeleteAll(string name)
		{
			// The key is opened writable because DeleteSubKeyTree needs write access; the child is
			// opened only to test that it exists and is disposed before the delete.
			using (RegistryKey key = root.OpenSubKey(subKey, true))
			{
				using (RegistryKey child = key?.OpenSubKey(name))
				{
					if (child == null)
					{
						return false;
					}
				}
				key.DeleteSubKeyTree(name);
				return true;
			}
		}
	}
}
