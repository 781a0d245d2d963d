/*
 * A WPF page whose button handler removes an uninstall registration. Button_Click calls
 * DeleteRegistry, which uses RegistryHelper to open a key under the Uninstall path of
 * HKEY_LOCAL_MACHINE. It then passes AvgMaker_Editor to DeleteAll and writes the return value to
 * the console.
 */
using _66RPGINSTALL.Models;
using Microsoft.Win32;
using BrineLin;
using System;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using IO = System.IO;
namespace _66RPGINSTALL
{
    /// <summary>
    /// uninstall.xaml 的交互逻辑
    /// </summary>
    public partial class uninstall : Page
    {
        public uninstall()
        {
            // Loads the controls declared in the page's XAML, so it must run before any of them is
            // used.
            InitializeComponent();
        }
        private void DeleteRegistry()
        {
            try
            {
                RegistryHelper registryHelperReg = new RegistryHelper(@"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", Registry.LocalMachine);
                Console.WriteLine(registryHelperReg.DeleteAll("AvgMaker_Editor"));
            }
            catch (Exception er)
            {
                // Failures are logged and shown, since the entry then stays in place.
                LogClass.DebugLog(er.Message + Environment.NewLine + er.StackTrace);
                System.Windows.MessageBox.Show(er.Message);
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DeleteRegistry();
        }
    }
}
