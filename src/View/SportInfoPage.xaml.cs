/*
 * Sets the page to use the shared VM_Setting instance. The competition button opens a modal login
 * window bound to that same instance unless a scan is running. Choosing a competition reloads its
 * checkpoint list.
 */
using DorsaLor.Common;
using DorsaLor.Util;
using DorsaLor.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorsaLor.View
{
    /// <summary>
    /// SportInfoPage.xaml 的交互逻辑
    /// </summary>  
    public partial class SportInfoPage : Page
    {
        public SportInfoPage()
        {
            InitializeComponent();
            VM_Setting m = VM_Setting.GetInstance();
            this.DataContext = m;
        }

        private void BTN_CMPT_CLICK(object sender, RoutedEventArgs e)
        {
            // Returns without opening the window while ConfigUtil.IsChkScaning reports true.
            if (ConfigUtil.IsChkScaning())
                return;

            VM_Setting m = VM_Setting.GetInstance();
            LoginWindow win = new LoginWindow();
            win.DataContext = m;
            // ShowDialog blocks here until the login window closes.
            win.ShowDialog();
        }

        private void CBOX_CMPT_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                VM_Setting m = VM_Setting.GetInstance();
                // If SelectedCMPT is null, for example when the selection is cleared, the
                // exception is logged rather than thrown.
                m.getCpList(m.SelectedCMPT.CmptId);
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
            }
        }

        private void CBOX_CP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
