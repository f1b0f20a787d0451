/*
 * Shows the reader list held by the VM_ReadersManager instance from GetInstance and loads the
 * saved readers into it on a separate thread. It handles the manager's add and edit requests
 * through a dialog. Edits are made on a copy and written back only when the dialog is accepted,
 * and then the whole list is saved through XMLHandler. When the page loads, it fills the total and
 * connected reader counts once.
 */
using DorsaLor.Common;
using DorsaLor.IVControl;
using DorsaLor.Util;
using DorsaLor.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DorsaLor.View
{
    /// <summary>
    /// ReaderManagerPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReaderManagerPage : Page
    {
        VM_ReadersManager readerManager;
        public ReaderManagerPage()
        {
            InitializeComponent();
            readerManager = VM_ReadersManager.GetInstance();
            readerManager.ReaderInfoEditEvent += ReaderManager_ReaderInfoEditEvent;
            this.DataContext = readerManager;
            // Loading runs on a new foreground thread, so the constructor returns before the saved
            // readers are added.
            Thread loadThread = new Thread(LoadReaders);
            loadThread.Start();
        }

        private void LoadReaders()
        {
            loadReaderFromConfig();

            // Only the first start waits 2 seconds after loading; the flag is then cleared, so
            // later loads skip the wait.
            if (AppBaseData.isFirstTimeStart)
            {
                Thread.Sleep(2000);
                AppBaseData.isFirstTimeStart = false;
            }
        }
        void ReaderManager_ReaderInfoEditEvent(VM_Reader reader, ReaderAction action)
        {
            // Without ReaderConfig permission the request is dropped with no message.
            if (PermissionUtil.HasBaseActionPermission(PAction.ReaderConfig))
            {
                // A new object is edited so that a cancelled dialog leaves the original reader
                // unchanged; for AddNew it starts empty.
                VM_Reader reader2AddOrEdit = new VM_Reader();
                reader2AddOrEdit.Reconnecting = false;
                if (action == ReaderAction.Edit)
                {
                    reader2AddOrEdit.ReaderName = reader.ReaderName;
                    reader2AddOrEdit.ReaderIP = reader.ReaderIP;
                    reader2AddOrEdit.ReaderSelectedFREQ = reader.ReaderSelectedFREQ;
                    // The frequency list is copied too, and handed back only when the dialog is
                    // accepted.
                    reader2AddOrEdit.ReaderFREQList = reader.ReaderFREQList == null ? null : new ObservableCollection<VM_Reader_FREQ>(
                        reader.ReaderFREQList.Select(f => new VM_Reader_FREQ { FreqValue = f.FreqValue, IsSelected = f.IsSelected }));
                }

                AddReaderWindows readerWindows = new AddReaderWindows();
                readerWindows.DataContext = reader2AddOrEdit;
                // ShowDialog returns a nullable bool, and only true, an accepted dialog, applies
                // the changes.
                if (readerWindows.ShowDialog().Value)
                {
                    setReaderName(reader2AddOrEdit);

                    string selectedFreq = "";
                    // Selected frequencies are joined with no separator: selected values 1 and 3
                    // give "Reader_1Reader_3". When none is selected the string stays empty and
                    // the earlier selection is kept.
                    foreach (VM_Reader_FREQ freq in reader2AddOrEdit.ReaderFREQList)
                    {
                        if (freq.IsSelected)
                        {
                            selectedFreq += string.Format("Reader_{0}", freq.FreqValue);
                        }
                    }

                    if (action == ReaderAction.AddNew)
                    {
                        if (!string.IsNullOrWhiteSpace(selectedFreq))
                        {
                            reader2AddOrEdit.ReaderSelectedFREQ = selectedFreq;
                        }
                        readerManager.AddReaderToList(reader2AddOrEdit);
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(selectedFreq))
                        {
                            reader.ReaderSelectedFREQ = selectedFreq;
                        }
                        reader.ReaderName = reader2AddOrEdit.ReaderName;
                        reader.ReaderIP = reader2AddOrEdit.ReaderIP;
                        reader.ReaderFREQList = reader2AddOrEdit.ReaderFREQList;
                        // Reconnecting raises no change notification, so this only sets the flag.
                        reader.Reconnecting = true;
                    }
                    // Both paths save the complete list, not just the changed reader.
                    XMLHandler.SaveReaderConfig(readerManager.ReaderList.ToList());
                }
            }
        }


        private void loadReaderFromConfig()
        {
            List<VM_Reader> readerConfigs = XMLHandler.LoadReaderConfig();
            foreach (VM_Reader reader in readerConfigs)
            {
                readerManager.AddReaderToList(reader);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The counts are set once on load and not refreshed here when statuses change.
            // Distinct compares by reference because VM_Reader does not override Equals, so it
            // drops only the same object listed twice.
            readerManager.TotalReaders = readerManager.ReaderList.Count.ToString();
            IEnumerable<VM_Reader> readers = readerManager.ReaderList.Where(p => p.ReaderStatus == StringOfTextHandler.READER_CONNTED);
            readerManager.ConnectedReaders = readers.Distinct().Count().ToString();
        }

        private void setReaderName(VM_Reader reader)
        {
            // Both branches end with ReaderName equal to ConfigUtil.getIPStr(ReaderIP), so a name
            // typed in the dialog is replaced by the one derived from the IP.
            if ("".Equals(reader.ReaderName) || reader.ReaderName == null)
            {
                reader.ReaderName = ConfigUtil.getIPStr(reader.ReaderIP);
            }
            else
            {
                string nameFromIP = ConfigUtil.getIPStr(reader.ReaderIP);
                if (!nameFromIP.Equals(reader.ReaderName))
                {
                    reader.ReaderName = nameFromIP;
                }
            }
        }
    }
}
