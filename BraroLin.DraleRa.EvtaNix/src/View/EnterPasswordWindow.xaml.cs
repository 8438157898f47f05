using System.Windows;
using BraroLin.DraleRa.EvtaNix.ViewModel;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для EnterPasswordWindow.xaml
    /// </summary>
    public partial class EnterPasswordWindow : Window
    {
        public EnterPasswordWindow()
        {
            InitializeComponent();
        }

        // PasswordBox не даёт привязать Password, пароль передаётся в модель отсюда
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((EnterPasswordViewModel)DataContext).AdminPwd = PasswordBox.Password;
        }
    }
}
