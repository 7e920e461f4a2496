using System;
using System.Windows;
using System.Windows.Media;

namespace GunsonuRapor
{
    public partial class MainWindow : Window
    {
        private readonly MainModel _model = new MainModel();

        public MainWindow()
        {
            InitializeComponent();

            try
            {
                _model.LoadConfig();
            }
            catch (Exception ex)
            {
                Hata(ex);
            }

            // The passwords raise no PropertyChanged and PasswordBox cannot bind, so they are
            // copied by hand.
            SqlPasBox.Password = _model.SqlPas;
            MailPasswordBox.Password = _model.MailPassword;

            DataContext = _model;
        }

        private void Kaydet_Click(object sender, RoutedEventArgs e)
        {
            _model.SqlPas = SqlPasBox.Password;
            _model.MailPassword = MailPasswordBox.Password;

            try
            {
                _model.SaveConfig();
            }
            catch (Exception ex)
            {
                Hata(ex);
            }
        }

        /// <summary>
        /// A missing or broken appsettings.json is shown in the status line instead of closing
        /// the window.
        /// </summary>
        private void Hata(Exception ex)
        {
            _model.SqlDurum = ex.Message;
            _model.SqlStatusColor = Brushes.Red;
        }
    }
}
