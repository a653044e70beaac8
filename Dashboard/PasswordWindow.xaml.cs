using System;
using System.Windows;
using Extensions;
using MyDashBoardNS;

namespace Dashboard
{
    public partial class PasswordWindow : Window
    {
        private readonly string _param = "";

        public string OldPwd { get; set; }

        public PasswordWindow()
        {
            InitializeComponent();
            txtPassword.Focus();
        }

        public PasswordWindow(string param)
            : this()
        {
            _param = param;
            Title = "Confirm Old Password";
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _MyDashboard dashboard = Application.Current.MainWindow as _MyDashboard;
                if (_param == "OLD_PWD")
                {
                    if (txtPassword.Password.IsInArray(OldPwd))
                    {
                        dashboard.ConfirmedOldPwd();
                    }
                    else
                    {
                        MessageBox.Show("Old password does not match.");
                    }
                }
                else
                {
                    SmartLibraryM slm = new SmartLibraryM();
                    if (slm.ValidateUserPassword(new Settings { NewPassword = txtPassword.Password }))
                    {
                        dashboard.SmartLibPwdConfirmed();
                    }
                    else
                    {
                        MessageBox.Show(slm.ActionMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _MyDashboard dashboard = Application.Current.MainWindow as _MyDashboard;
            dashboard.ValidUser("cancel");
        }
    }
}
