using DorsaLor.Model;
using DorsaLor.View;
using System.Windows;
using System.Windows.Controls;

namespace DorsaLor
{
    /// <summary>
    /// Prepares the store, signs in, then opens the main window with the competition and reader
    /// pages and starts the scan pipeline for the program's life.
    /// </summary>
    public partial class App : Application
    {
        private ValidScaningDataHandler scaningDataHandler;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DBHandler.PrepareDB();
            // The shutdown mode is explicit until here, so closing the dialog does not end the
            // program before the main window opens.
            if (new LoginWindow().ShowDialog() != true)
            {
                Shutdown();
                return;
            }
            scaningDataHandler = new ValidScaningDataHandler();

            TabControl tabs = new TabControl();
            tabs.Items.Add(new TabItem { Header = "赛事/Competition", Content = new Frame { Content = new SportInfoPage() } });
            tabs.Items.Add(new TabItem { Header = "读卡器/Readers", Content = new Frame { Content = new ReaderManagerPage() } });
            MainWindow = new Window { Title = "Scanner", Width = 800, Height = 500, Content = tabs };
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }
    }
}
