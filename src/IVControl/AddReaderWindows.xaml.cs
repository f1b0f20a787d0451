using DorsaLor.Util;
using DorsaLor.ViewModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace DorsaLor.IVControl
{
    /// <summary>
    /// Edits the address and frequency ticks of the reader given as DataContext.
    /// </summary>
    public partial class AddReaderWindows : Window
    {
        public AddReaderWindows()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A reader without a frequency list gets one from the ReaderFREQ setting, with the values
        /// in its ReaderSelectedFREQ ticked.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            VM_Reader reader = (VM_Reader)DataContext;
            if (reader.ReaderFREQList == null)
            {
                string selected = reader.ReaderSelectedFREQ ?? "";
                reader.ReaderFREQList = new ObservableCollection<VM_Reader_FREQ>(
                    ConfigUtil.ReadAppConfig("ReaderFREQ").Split(',').Select(v => v.Trim()).Where(v => v != "")
                    .Select(v => new VM_Reader_FREQ { FreqValue = v, IsSelected = selected.Contains("Reader_" + v) }));
            }
        }

        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigUtil.IsIPAddress(((VM_Reader)DataContext).ReaderIP))
            {
                MessageBox.Show("IP地址不正确/Invalid IP address");
                return;
            }
            DialogResult = true;
        }

        private void BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
