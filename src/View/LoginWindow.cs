/*
 * Runs a login dialog over the shared VM_Setting instance: the button checks both fields are
 * filled, copies them into the settings and verifies them on a background thread. Status text
 * returns to the UI thread through the captured SynchronizationContext, and on success
 * Globe.IsLoginSuccess is set, which lets the upload worker send, and the dialog closes with
 * DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using DorsaLor.Model;
using DorsaLor.ViewModel;
using System.Security.Cryptography;
using DorsaLor.Common;

namespace DorsaLor.View
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        SynchronizationContext context;
        public LoginWindow()
        {
            // The singleton keeps values between windows, so the password and last message are
            // cleared before binding.
            VM_Setting setting = VM_Setting.GetInstance();
            setting.PassWord = "";
            setting.LoginMessage = "";
            this.DataContext = setting;
            InitializeComponent();


            // Captured on the constructing thread; the window must be built on the UI thread so
            // Post runs LoginMessageShow there.
            context = SynchronizationContext.Current;
        }

        private void LoginMessageShow(object message)
        {
            lbl_Tips.Content = message.ToString();
            // Closing depends on an exact match with the success text set in RealLogin; changing
            // either string stops the dialog from closing.
            // A dialog closed while the check ran is left closed.
            if (IsVisible && "验证成功/Login Sussess".Equals(message.ToString()))
            {
             
                // This sleep runs on the UI thread and freezes the window for one second before it
                // closes.
                Thread.Sleep(1000);
                VM_Setting setting = VM_Setting.GetInstance();
                setting.Message = "";
                this.DialogResult = true;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox)sender;
            VM_Setting setting = VM_Setting.GetInstance();
            // PasswordBox.Password cannot be data-bound, so each change is copied into the
            // settings here.
            setting.PassWord = passwordBox.Password;

        }

        private void Btn_CloseForm_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }

        private void BTN_LOGIN_Click(object sender, RoutedEventArgs e)
        {

            //参数
            if (string.IsNullOrEmpty(UserID.Text) || string.IsNullOrEmpty(PassWord.Password))
            {
                MessageBox.Show("账号或密码为空/Account or password is empty");
                return;
            }

            VM_Setting setting = VM_Setting.GetInstance();
            try
            {
                setting.LoginMessage = "验证中/Verifing";
                setting.UserID = UserID.Text;
                setting.PassWord = PassWord.Password;
                context.Post(LoginMessageShow, setting.LoginMessage);

                // The try covers only starting the thread; exceptions inside RealLogin happen on
                // that thread and are not caught here.
                Thread thread=new Thread(new ThreadStart(RealLogin));
                thread.IsBackground = true;
                thread.Start();

            }            
            catch (Exception ex)
            {
                LoggerUtil.WriteLine(ex.Message);
                setting.LoginMessage = "登录失败/Login Failed";
                context.Post(LoginMessageShow, setting.LoginMessage);
              
                return;
            }
        }


        private void RealLogin()
        {
           
            VM_Setting setting = VM_Setting.GetInstance();
            setting.LoginMessage = "验证中/Verifing";
            context.Post(LoginMessageShow, setting.LoginMessage);


            // An empty result means the credentials were accepted; any other text is shown as the
            // failure reason.
            string message = JsonToObject.ValidateUser(setting.UserID, setting.PassWord);

            if (string.IsNullOrEmpty(message))
            {

                //complist
                setting.CmptListSearchMethod();

                setting.LoginMessage = "验证成功/Login Sussess";
                // Set only after the competition list has loaded; this flag gates the upload
                // worker's sending.
                Globe.IsLoginSuccess = true;
            }
            else
            {
                setting.LoginMessage = message;
            }



            context.Post(LoginMessageShow, setting.LoginMessage);
        }

      
    }

}
