/*
 * Holds one shared view model for the reader page. The Add and Edit commands open no window
 * themselves: they raise ReaderInfoEditEvent with a reader and an action, and whoever subscribes
 * shows the dialog. AddReaderToList runs its change on the UI dispatcher and recounts
 * TotalReaders, and the count properties notify only on a real change.
 */
using DorsaLor.IVControl;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace DorsaLor.ViewModel
{
    /// <summary>
    /// The listed readers with their counts, and the Add and Edit commands that ask the page to
    /// open the reader dialog.
    /// </summary>
    public class VM_ReadersManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Created eagerly; the private constructor leaves GetInstance as the only way to reach it.
        /// </summary>
        private static readonly VM_ReadersManager instance = new VM_ReadersManager();

        public static VM_ReadersManager GetInstance()
        {
            return instance;
        }

        private VM_ReadersManager()
        {
            // Add passes no reader, so the subscriber must create one.
            AddReaderCommand = new RelayCommand(p => OnReaderInfoEdit(null, ReaderAction.AddNew));
            EditReaderCommand = new RelayCommand(p => OnReaderInfoEdit((VM_Reader)p, ReaderAction.Edit), p => p is VM_Reader);
        }

        public ObservableCollection<VM_Reader> ReaderList { get; } = new ObservableCollection<VM_Reader>();

        string totalReaders;
        public string TotalReaders
        {
            get { return totalReaders; }
            // Assigning the same text raises no PropertyChanged.
            set { if (value != totalReaders) { totalReaders = value; OnChangeHandler("TotalReaders"); } }
        }

        string connectedReaders;
        public string ConnectedReaders
        {
            get { return connectedReaders; }
            set { if (value != connectedReaders) { connectedReaders = value; OnChangeHandler("ConnectedReaders"); } }
        }

        public ICommand AddReaderCommand { get; }

        /// <summary>
        /// Takes the selected reader as its parameter.
        /// </summary>
        public ICommand EditReaderCommand { get; }

        public event Action<VM_Reader, ReaderAction> ReaderInfoEditEvent;

        private void OnReaderInfoEdit(VM_Reader reader, ReaderAction action)
        {
            // With no subscriber both commands do nothing.
            if (ReaderInfoEditEvent != null)
            {
                ReaderInfoEditEvent(reader, action);
            }
        }

        /// <summary>
        /// Callable from any thread: the list is changed on the UI thread.
        /// </summary>
        public void AddReaderToList(VM_Reader reader)
        {
            // Invoke blocks the calling thread until the UI thread has added the reader.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ReaderList.Add(reader);
                // Only the total is recounted; ConnectedReaders is set elsewhere.
                TotalReaders = ReaderList.Count.ToString();
            }));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChangeHandler(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
