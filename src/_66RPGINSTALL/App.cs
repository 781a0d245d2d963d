namespace _66RPGINSTALL {
    using BrineLin;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Threading;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using _66RPGINSTALL.Models;
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        
        private System.Threading.Mutex mutex;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("View/MainWindow.xaml", System.UriKind.Relative);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.STAThreadAttribute()]
        public static void Main() {
            _66RPGINSTALL.App app = new _66RPGINSTALL.App();
            app.InitializeComponent();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);

            try
            {
                bool ok;
                this.mutex = new System.Threading.Mutex(true, "CALRANOR_INSTALL_EXE", out ok);

                if (!ok)
                {
                    _ = MessageBox.Show("已有一个程序正在运行");
                    Environment.Exit(0);
                }

                AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;

                if (File.Exists(GlobalCache.SettingPath))
                {
                    GlobalCache.DownloadUrl = "http://file.download.example/patch/rpg-setup.exe";
                }
            }
            catch (Exception exp)
            {
                LogClass.DebugLog("启动时错误信息:" + exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }

        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = executingAssembly.GetName();
            string wantResourceName = assemblyName.Name + ".Resource.Costura.dll";

            AssemblyName reqAssemblyName = new AssemblyName(args.Name);
            string resourceName = $"{reqAssemblyName.Name}.dll";
            bool isMainResource = wantResourceName == reqAssemblyName.Name;
            if (isMainResource)
            {
                resourceName = $"{assemblyName.Name}.Resource.dll";
            }
            else if (!reqAssemblyName.CultureInfo.Equals(System.Globalization.CultureInfo.InvariantCulture))
            {
                resourceName = $"{reqAssemblyName.CultureInfo}.{resourceName}";
            }

            using (var stream = executingAssembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                return Assembly.Load(buffer);
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is COMException comException && comException.ErrorCode == -2147221040)
            {
                e.Handled = true;
                return;
            }
            if (e.Exception is OutOfMemoryException)
            {
                System.GC.Collect();
                return;
            }
            LogClass.DebugLog("启动时错误信息:" + e.Exception.Message + Environment.NewLine + e.Exception.StackTrace);
            e.Handled = true;
            Environment.Exit(0);
        }
    }
}
