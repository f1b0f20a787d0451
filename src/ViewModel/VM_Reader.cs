/*
 * Bindable state for one reader. Name, IP, status, frequency list and selected frequency each
 * raise PropertyChanged when given a different value, while Reconnecting is a plain flag with no
 * notification.
 */
using DorsaLor.IVControl;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace DorsaLor.ViewModel
{
    public class VM_Reader : INotifyPropertyChanged
    {

        #region properties for compent references

        /// <summary>
        /// The page compares this with StringOfTextHandler.READER_CONNTED to count connected
        /// readers.
        /// </summary>
        string readerStatus;
        public string ReaderStatus
        {
            get { return readerStatus; }
            set
            {
                // Strings compare by value, so assigning an equal string raises no event.
                if (value != readerStatus)
                {
                    readerStatus = value;
                    OnChangeHandler("ReaderStatus");
                }
            }
        }

        string readerIP;
        public string ReaderIP
        {
            get { return readerIP; }
            set
            {
                if (value != readerIP)
                {
                    readerIP = value;
                    OnChangeHandler("ReaderIP");
                }
            }
        }

        string readerName;
        public string ReaderName
        {
            get { return readerName; }
            set
            {
                if (value != readerName)
                {
                    readerName = value;
                    OnChangeHandler("ReaderName");
                }
            }
        }

        /// <summary>
        /// Compared by reference: replacing the collection raises ReaderFREQList, while adding or
        /// removing items raises only the collection's own CollectionChanged.
        /// </summary>
        ObservableCollection<VM_Reader_FREQ> readerFREQList;
        public ObservableCollection<VM_Reader_FREQ> ReaderFREQList
        {
            get {return readerFREQList; }
            set {
                if (value != readerFREQList)
                {
                    readerFREQList = value;
                    OnChangeHandler("ReaderFREQList");
                }
            }
        }

        /// <summary>
        /// Holds the joined string built by ReaderManagerPage, such as "Reader_1Reader_3".
        /// </summary>
        string readerSelectedFREQ;
        public string ReaderSelectedFREQ
        {
            get { return readerSelectedFREQ; }
            set
            {
                if (value != readerSelectedFREQ)
                {
                    readerSelectedFREQ = value;
                    OnChangeHandler("ReaderSelectedFREQ");
                }
            }
        }


        #endregion

        #region ViewModel methods

        private bool reconnecting = false;
        /// <summary>
        /// Unlike the properties above, setting this raises no PropertyChanged, so bindings to it
        /// do not update.
        /// </summary>
        public bool Reconnecting
        {
            get { return reconnecting; }
            set { reconnecting = value; }
        }

        #endregion

        #region Implementing INotifyPropertyChanged interface

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChangeHandler(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
}
