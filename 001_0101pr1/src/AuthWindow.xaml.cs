/*
 * Signs a user in or registers a new account through DbHelper, then opens the main window for that
 * user and closes itself. Registration needs a non-blank login and password and a login not
 * already in use; the other profile fields may be empty.
 */
using System.Windows;
using System.Windows.Controls;
using _0101pr1.Data;
using _0101pr1.Models;

namespace _0101pr1
{
    /// <summary>
    /// Логика взаимодействия для AuthWindow.xaml
    /// </summary>
    public partial class AuthWindow : Window
    {
        public AuthWindow() => InitializeComponent();

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            // Login returns null both for an unknown login and for a wrong password, so one
            // message covers both cases.
            User user = DbHelper.Login(LoginBox.Text, PassBox.Password);
            if (user == null) 
            { 
                MessageBox.Show("Неверный логин или пароль!"); 
                return; 
            }
            new MainWindow(user).Show();
            Close();
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(RegLogin.Text) || string.IsNullOrWhiteSpace(RegPass.Password)) 
            { 
                MessageBox.Show("Заполните логин и пароль!"); 
                return; 
            }
            if (DbHelper.IsLoginTaken(RegLogin.Text)) 
            { 
                MessageBox.Show("Этот логин уже занят!"); 
                return; 
            }
            // Register writes only a salted hash to the database, but the object it returns still
            // holds the password as typed.
            var newUser = new User 
            { 
                Login = RegLogin.Text, 
                Password = RegPass.Password, 
                FullName = RegName.Text, 
                Phone = RegPhone.Text, 
                Address = RegAddress.Text 
            };
            var saved = DbHelper.Register(newUser);
            MessageBox.Show("Регистрация успешна!");
            new MainWindow(saved).Show();
            Close();
        }
    }
}
