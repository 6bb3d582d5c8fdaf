/*
 * Looks up the user by the trimmed login and the untrimmed password through DbHelper.Login. On
 * failure it shows a warning and keeps the window open. On success it greets the user, opens
 * MainWindow with the returned User and closes itself.
 */
using System;
using System.Windows;
using IxsaNor.Data;
using IxsaNor.Models;

namespace IxsaNor
{
    public partial class AuthWindow : Window
    {
        public AuthWindow() { InitializeComponent(); }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            var user = DbHelper.Login(LoginBox.Text.Trim(), PassBox.Password);
            if (user == null)
            {
                MessageBox.Show("Неверный логин или пароль!", "Ошибка входа", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Красивый формат обращения: Имя Фамилия
            string[] nameParts = user.FullName.Split(' ');
            // FullName is split on single spaces, so "A B C" is greeted as "B A". A one-word name
            // is shown unchanged.
            string displayName = nameParts.Length >= 2 ? $"{nameParts[1]} {nameParts[0]}" : user.FullName;

            MessageBox.Show($"Добро пожаловать, {displayName}!\nВаша роль в системе: {user.Role}.", "Успешная авторизация", MessageBoxButton.OK, MessageBoxImage.Information);
            new MainWindow(user).Show();
            Close();
        }
    }
}
