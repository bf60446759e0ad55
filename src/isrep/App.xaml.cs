using System.Windows;
using SOLLAVIK.ISR.Common;

namespace isrep
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The command line is read here, before StartupUri creates MainWindow, whose constructor
        /// already asks GlobalSettings for the passive mode.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            GlobalSettings.SingletonInstance = new GlobalSettings(e.Args);
            base.OnStartup(e);
        }
    }
}
