/*
 * Single shared view model for signing in and choosing a competition. Each setter raises
 * PropertyChanged only when the value differs, and SelectedCMPT also copies the chosen
 * competition's ID into Globe.CompitionID so both stay in step. CmptListSearchMethod and getCpList
 * fetch from the server through JsonToObject and replace the bound lists.
 */
using DorsaLor.Common;
using DorsaLor.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DorsaLor.ViewModel
{
    /// <summary>
    /// Sign-in and competition choice, shared by the login dialog and the competition page.
    /// </summary>
    public class VM_Setting : INotifyPropertyChanged
    {
        /// <summary>
        /// Created eagerly; without a public constructor every caller shares this one object.
        /// </summary>
        private static readonly VM_Setting instance = new VM_Setting();

        public static VM_Setting GetInstance()
        {
            return instance;
        }

        #region properties for compent references

        string userID;
        public string UserID
        {
            get { return userID; }
            // The comparison is by value for strings, so setting the same text again notifies
            // nobody.
            set { if (value != userID) { userID = value; OnChangeHandler("UserID"); } }
        }

        string passWord;
        public string PassWord
        {
            get { return passWord; }
            set { if (value != passWord) { passWord = value; OnChangeHandler("PassWord"); } }
        }

        string loginMessage;
        public string LoginMessage
        {
            get { return loginMessage; }
            set { if (value != loginMessage) { loginMessage = value; OnChangeHandler("LoginMessage"); } }
        }

        string message;
        public string Message
        {
            get { return message; }
            set { if (value != message) { message = value; OnChangeHandler("Message"); } }
        }

        // Lists are replaced, not edited, because they are loaded on the login's worker thread.
        List<CmptInfo> cmptList = new List<CmptInfo>();
        public List<CmptInfo> CmptList
        {
            get { return cmptList; }
            // The check is by reference, so a freshly fetched list notifies even when its contents
            // match the old one.
            set { if (value != cmptList) { cmptList = value; OnChangeHandler("CmptList"); } }
        }

        List<CpInfo> cpList = new List<CpInfo>();
        public List<CpInfo> CpList
        {
            get { return cpList; }
            set { if (value != cpList) { cpList = value; OnChangeHandler("CpList"); } }
        }

        /// <summary>
        /// The chosen competition becomes the one new records are stamped with.
        /// </summary>
        CmptInfo selectedCMPT;
        public CmptInfo SelectedCMPT
        {
            get { return selectedCMPT; }
            set
            {
                // Reference comparison: a different CmptInfo object with the same ID still counts
                // as a change.
                if (value != selectedCMPT)
                {
                    selectedCMPT = value;
                    // Clearing the selection clears the competition ID as well, so it never keeps
                    // a stale one.
                    Globe.CompitionID = value == null ? null : value.CmptId;
                    OnChangeHandler("SelectedCMPT");
                }
            }
        }

        #endregion

        #region ViewModel methods

        public void CmptListSearchMethod()
        {
            try
            {
                // On failure the error is logged and the previous list stays.
                CmptList = JsonToObject.getCmptList();
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
            }
        }

        public void getCpList(string cmptId)
        {
            // No catch: a failed request throws to the caller and CpList keeps its old value.
            CpList = JsonToObject.getCpList(cmptId);
        }

        #endregion

        #region Implementing INotifyPropertyChanged interface

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChangeHandler(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
