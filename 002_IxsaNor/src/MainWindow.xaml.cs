/*
 * Main window for a signed-in user. It shows games, game sessions, tournaments and, for the
 * administrator role only, the user list, all fetched through DbHelper. The constructor stores the
 * user, hides controls by role, then loads data. Every add, delete, save and session registration
 * calls LoadAllData again to rebind the lists with fresh data. Picked photos wait as raw bytes in
 * _tempGamePhoto and _tempUserPhoto until the matching add or save hands them on. _editingUser is
 * the user shown in the edit form.
 */
using System;
using System.Windows;
using IxsaNor.Data;
using IxsaNor.Models;

namespace IxsaNor
{
    public partial class MainWindow : Window
    {
        private readonly User _currentUser;
        /// <summary>
        /// Holds the picked game photo's file bytes. PickGamePhoto_Click sets it, and AddGame_Click
        /// attaches it to the new game and then clears it.
        /// </summary>
        private byte[] _tempGamePhoto;
        /// <summary>
        /// Photo bytes for the user form. It starts as the selected user's photo, a picked file
        /// replaces it, NewUser_Click clears it, and SaveUser_Click writes it into _editingUser.
        /// </summary>
        private byte[] _tempUserPhoto;
        /// <summary>
        /// Set by a grid selection or by NewUser_Click. A fresh User keeps Id 0, which
        /// DeleteUser_Click ignores.
        /// </summary>
        private User _editingUser;

        public MainWindow(User user)
        {
            InitializeComponent();
            _currentUser = user;
            UserInfoText.Text = $"{user.FullName}  |  Роль: {user.Role}";
            TourPlayerName.Text = user.FullName;
            ApplyRolePermissions();
            LoadAllData();
        }

        /// <summary>
        /// Role strings are compared exactly. Administrators see every panel. Masters get game and
        /// tournament management but not game deletion, the admin session panel or the users tab.
        /// Any other role sees none of these.
        /// </summary>
        private void ApplyRolePermissions()
        {
            bool isAdmin = _currentUser.Role == "Администратор";
            bool isMaster = _currentUser.Role == "Мастер";

            UsersTab.Visibility = isAdmin ? Visibility.Visible : Visibility.Collapsed;
            GameManagePanel.Visibility = (isAdmin || isMaster) ? Visibility.Visible : Visibility.Collapsed;
            DeleteGameBtn.Visibility = isAdmin ? Visibility.Visible : Visibility.Collapsed;
            TournamentManagePanel.Visibility = (isAdmin || isMaster) ? Visibility.Visible : Visibility.Collapsed;
            AdminSessionPanel.Visibility = isAdmin ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The same games list feeds both GamesList and the tournament game combo. Selecting index
        /// 0 keeps a game chosen for AddTournament_Click, and with no games the combo stays
        /// unselected. Users are fetched only for administrators, matching the tab that
        /// ApplyRolePermissions shows.
        /// </summary>
        private void LoadAllData()
        {
            var games = DbHelper.GetGames();
            GamesList.ItemsSource = games;
            TourGameCombo.ItemsSource = games;
            if (games.Count > 0) TourGameCombo.SelectedIndex = 0;
            SessionsGrid.ItemsSource = DbHelper.GetSessions();
            TournamentsGrid.ItemsSource = DbHelper.GetTournaments();
            if (_currentUser.Role == "Администратор") UsersGrid.ItemsSource = DbHelper.GetUsers();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var result = MessageBox.Show("Вы действительно хотите завершить работу в системе?", "Подтверждение выхода", MessageBoxButton.YesNo, MessageBoxImage.Question);
            // Any answer other than Yes cancels the close. Exit_Click, which only calls Close,
            // also passes through this prompt.
            if (result != MessageBoxResult.Yes) e.Cancel = true;
        }

        private void Exit_Click(object sender, RoutedEventArgs e) => Close();

        private void PickGamePhoto_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Изображения|*.jpg;*.jpeg;*.png;*.bmp" };
            if (dlg.ShowDialog() == true)
            {
                // The whole file is read into memory. Nothing reaches the database until
                // AddGame_Click runs.
                _tempGamePhoto = System.IO.File.ReadAllBytes(dlg.FileName);
                MessageBox.Show("Фотография игры выбрана и будет сохранена в базу данных.");
            }
        }

        private void AddGame_Click(object sender, RoutedEventArgs e)
        {
            // Failed parses leave age and rent at 0. Rent is kept only for exclusive games, so
            // typing 500 with the box unchecked still stores RentPrice 0.
            int.TryParse(GAge.Text, out int age);
            decimal.TryParse(GRent.Text, out decimal rent);
            var game = new BoardGame
            {
                Title = GTitle.Text,
                Category = GCategory.Text,
                Genre = GGenre.Text,
                Theme = GTheme.Text,
                AgeLimit = age,
                IsExclusive = GExclusive.IsChecked == true,
                RentPrice = GExclusive.IsChecked == true ? rent : 0,
                Description = GDesc.Text,
                PhotoData = _tempGamePhoto
            };
            DbHelper.AddGame(game);
            // Cleared so the next game added does not reuse this photo.
            _tempGamePhoto = null;
            LoadAllData();
            MessageBox.Show("Игра добавлена!");
        }

        private void DeleteGame_Click(object sender, RoutedEventArgs e)
        {
            if (GamesList.SelectedItem is BoardGame g)
            {
                DbHelper.DeleteGame(g.Id);
                LoadAllData();
            }
        }

        private void RegSession_Click(object sender, RoutedEventArgs e)
        {
            if (!(SessionsGrid.SelectedItem is GameSession s)) { MessageBox.Show("Выберите игротеку из списка!"); return; }
            // The seat counts are passed as the grid row currently holds them. The returned text
            // is shown as-is, and the reload then refreshes the counts.
            string res = DbHelper.RegisterForSession(s.Id, _currentUser.Id, s.MaxPlayers, s.CurrentPlayers);
            MessageBox.Show(res);
            LoadAllData();
        }

        private void AddSession_Click(object sender, RoutedEventArgs e)
        {
            int.TryParse(SessMinBox.Text, out int min);
            int.TryParse(SessMaxBox.Text, out int max);
            // A new session always starts one day after now. An unparsed min or max becomes 0, and
            // the games text is passed exactly as typed.
            DbHelper.AddSession(DateTime.Now.AddDays(1), _currentUser.Id, min, max, SessGamesBox.Text);
            LoadAllData();
        }

        private void RegTournament_Click(object sender, RoutedEventArgs e)
        {
            if (!(TournamentsGrid.SelectedItem is Tournament t)) { MessageBox.Show("Выберите турнир из таблицы!"); return; }
            // Here a bad age stops registration, unlike the other forms, where failed parses
            // silently become 0. The returned message is shown and the grids are not reloaded.
            if (!int.TryParse(TourPlayerAge.Text, out int age)) { MessageBox.Show("Введите корректный возраст числом!"); return; }
            string res = DbHelper.RegisterForTournament(t, _currentUser, age);
            MessageBox.Show(res, "Результат регистрации");
        }

        private void AddTournament_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected game the button does nothing.
            if (!(TourGameCombo.SelectedItem is BoardGame game)) return;
            decimal.TryParse(TourPriceBox.Text, out decimal price);
            // The tournament copies its age limit from the chosen game and starts seven days after
            // now. An unparsed price becomes 0.
            DbHelper.AddTournament(DateTime.Now.AddDays(7), game.AgeLimit, game.Id, price, _currentUser.Id);
            LoadAllData();
        }

        private void DeleteTournament_Click(object sender, RoutedEventArgs e)
        {
            if (TournamentsGrid.SelectedItem is Tournament t) { DbHelper.DeleteTournament(t.Id); LoadAllData(); }
        }

        private void UsersGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null selection leaves the form as it was.
            _editingUser = UsersGrid.SelectedItem as User;
            if (_editingUser == null) return;
            UFullName.Text = _editingUser.FullName;
            ULogin.Text = _editingUser.Login;
            // The password box is blanked rather than showing the stored password.
            UPass.Text = "";
            URole.Text = _editingUser.Role;
            // Starting from the existing photo means saving without a new pick keeps that photo.
            _tempUserPhoto = _editingUser.PhotoData;
            UserPhotoPreview.Source = _editingUser.PhotoSource;
        }

        private void PickUserPhoto_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Изображения|*.jpg;*.jpeg;*.png;*.bmp" };
            if (dlg.ShowDialog() == true)
            {
                _tempUserPhoto = System.IO.File.ReadAllBytes(dlg.FileName);
                UserPhotoPreview.Source = ImageHelper.BytesToImage(_tempUserPhoto);
            }
        }

        private void NewUser_Click(object sender, RoutedEventArgs e)
        {
            _editingUser = new User();
            // The chained assignment blanks all three boxes. The role combo keeps its current
            // choice.
            UFullName.Text = ULogin.Text = UPass.Text = "";
            _tempUserPhoto = null;
            UserPhotoPreview.Source = null;
        }

        private void SaveUser_Click(object sender, RoutedEventArgs e)
        {
            // Saving with nothing selected creates a new user from the form.
            if (_editingUser == null) _editingUser = new User();
            _editingUser.FullName = UFullName.Text;
            _editingUser.Login = ULogin.Text;
            _editingUser.Password = UPass.Text;
            // Falls back to "Игрок" when nothing is selected or the selected item is not a
            // ComboBoxItem.
            _editingUser.Role = (URole.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content.ToString() ?? "Игрок";
            _editingUser.PhotoData = _tempUserPhoto;

            DbHelper.SaveUser(_editingUser);
            LoadAllData();
            MessageBox.Show("Данные пользователя и фотография сохранены в PostgreSQL!");
        }

        private void DeleteUser_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when the form holds a user with a nonzero Id.
            if (_editingUser == null || _editingUser.Id == 0) return;
            DbHelper.DeleteUser(_editingUser.Id);
            LoadAllData();
        }
    }
}
