/*
 * Integration tests for the board-game club data layer, run against the live database behind
 * DbHelper rather than mocks. Each test makes its own users, games and sessions with Guid-suffixed
 * logins, titles or game lists, then finds them again by those unique values with Single. This
 * lets tests share a database that already holds seeded and earlier rows. The helpers save a row
 * and read back the stored copy, so assertions see the database-assigned Id and any values the
 * data layer changed on the way in.
 */
using System;
using System.Linq;
using IxsaNor.Data;
using IxsaNor.Models;
using Xunit;

namespace Tests
{
    public class BoardGameClubTests
    {
        /// <summary>
        /// Saves a user with the given role string and a known plain password, then reloads it by
        /// its unique login to get the generated Id.
        /// </summary>
        private static User NewUser(string role)
        {
            string login = "user-" + Guid.NewGuid();
            DbHelper.SaveUser(new User { Login = login, Password = "secret", FullName = "Сидоров Сидор Сидорович", Role = role });
            return DbHelper.GetUsers().Single(u => u.Login == login);
        }

        /// <summary>
        /// Adds a fully populated game, including photo bytes, with the given age limit, and
        /// reloads it by its unique title.
        /// </summary>
        private static BoardGame NewGame(int ageLimit)
        {
            string title = "Игра " + Guid.NewGuid();
            DbHelper.AddGame(new BoardGame
            {
                Title = title, Category = "Стратегия", Genre = "Экономика", Theme = "Космос", AgeLimit = ageLimit,
                Description = "Описание", IsExclusive = true, RentPrice = 450m, PhotoData = new byte[] { 1, 2, 3 }
            });
            return DbHelper.GetGames().Single(g => g.Title == title);
        }

        /// <summary>
        /// Looks the session up by its unique games list on every call, so the player counts are
        /// always fresh from the database.
        /// </summary>
        private static GameSession Session(string games) => DbHelper.GetSessions().Single(s => s.GamesList == games);

        /// <summary>
        /// RegisterForSession is passed the MaxPlayers and CurrentPlayers values read just before
        /// the call. Re-reading the session first keeps the full-session check in step with earlier
        /// sign-ups in the same test.
        /// </summary>
        private static string SignUp(string games, User player)
        {
            var s = Session(games);
            return DbHelper.RegisterForSession(s.Id, player.Id, s.MaxPlayers, s.CurrentPlayers);
        }

        [Fact]
        public void SeededAdministratorLogsInAndWrongPasswordIsRefused()
        {
            // Relies on a seeded administrator account with matching login and password.
            var admin = DbHelper.Login("admin", "admin");
            Assert.Equal("Администратор", admin.Role);
            Assert.Null(DbHelper.Login("admin", "wrong"));
        }

        [Fact]
        public void UserIsSavedUpdatedWithPhotoAndDeleted()
        {
            var user = NewUser("Игрок");
            // A user saved without a birth year or photo reads back as 0 and null.
            Assert.Equal(0, user.BirthYear);
            Assert.Null(user.PhotoData);
            // The stored password is not the plain text that was saved.
            Assert.NotEqual("secret", user.Password);

            user.Role = "Мастер";
            // Saving with an empty password must keep the old one, as the Login with the original
            // password further down checks.
            user.Password = "";
            user.PhotoData = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0, 255 };
            DbHelper.SaveUser(user);
            var updated = DbHelper.GetUsers().Single(u => u.Id == user.Id);
            Assert.Equal("Мастер", updated.Role);
            Assert.Equal(user.PhotoData, updated.PhotoData);
            Assert.Equal(user.Id, DbHelper.Login(user.Login, "secret").Id);

            DbHelper.DeleteUser(user.Id);
            Assert.DoesNotContain(DbHelper.GetUsers(), u => u.Id == user.Id);
        }

        [Fact]
        public void GameIsAddedReadBackAndDeletedWithItsTournaments()
        {
            var game = NewGame(12);
            Assert.Equal(("Стратегия", "Экономика", "Космос", 12, "Описание"), (game.Category, game.Genre, game.Theme, game.AgeLimit, game.Description));
            Assert.True(game.IsExclusive);
            Assert.Equal(450m, game.RentPrice);
            Assert.Equal(new byte[] { 1, 2, 3 }, game.PhotoData);

            // A tournament that refers to the game is created first, so the delete below also has
            // to remove it.
            DbHelper.AddTournament(DateTime.Now.AddDays(7), game.AgeLimit, game.Id, 100m, NewUser("Мастер").Id);
            DbHelper.DeleteGame(game.Id);
            Assert.DoesNotContain(DbHelper.GetGames(), g => g.Id == game.Id);
            Assert.DoesNotContain(DbHelper.GetTournaments(), t => t.GameId == game.Id);
        }

        [Fact]
        public void SessionSignUpRefusesSecondSignUpAndFullSession()
        {
            var master = NewUser("Мастер");
            string games = "Игры " + Guid.NewGuid();
            DbHelper.AddSession(DateTime.Now.AddDays(1), master.Id, 1, 2, games);
            var session = Session(games);
            // A new session starts with zero players, and MasterName is filled from the master's
            // user record.
            Assert.Equal((master.Id, "Сидоров Сидор Сидорович", 1, 2, 0), (session.MasterId, session.MasterName, session.MinPlayers, session.MaxPlayers, session.CurrentPlayers));

            var player = NewUser("Игрок");
            Assert.Equal("Успешно! Вы записаны на игротеку.", SignUp(games, player));
            Assert.Equal(1, Session(games).CurrentPlayers);
            Assert.Equal("Отказ: вы уже зарегистрированы на эту игротеку.", SignUp(games, player));
            // With MaxPlayers 2, a second distinct player brings the count to 2, and a third is
            // refused below.
            Assert.Equal("Успешно! Вы записаны на игротеку.", SignUp(games, NewUser("Игрок")));
            Assert.Equal("Отказ: достигнуто максимальное количество участников игротеки.", SignUp(games, NewUser("Игрок")));

            // Deleting the master must also remove the master's sessions.
            DbHelper.DeleteUser(master.Id);
            Assert.DoesNotContain(DbHelper.GetSessions(), s => s.GamesList == games);
        }

        [Fact]
        public void TournamentRegistrationChecksAgeAndRepeatThenTournamentIsDeleted()
        {
            var game = NewGame(16);
            var master = NewUser("Мастер");
            DbHelper.AddTournament(DateTime.Now.AddDays(7), game.AgeLimit, game.Id, 300m, master.Id);
            var tournament = DbHelper.GetTournaments().Single(t => t.GameId == game.Id);
            Assert.Equal((game.Title, master.FullName, 16, 300m), (tournament.GameTitle, tournament.MasterName, tournament.AgeLimit, tournament.Price));

            var player = NewUser("Игрок");
            // Age 15 against limit 16 is refused, while 16 is accepted, so the limit is inclusive.
            Assert.StartsWith("Отказ в регистрации: ваш возраст (15 лет)", DbHelper.RegisterForTournament(tournament, player, 15));
            Assert.StartsWith("Регистрация подтверждена!", DbHelper.RegisterForTournament(tournament, player, 16));
            // A repeat application by the same player is refused even when the age check passes.
            Assert.Equal("Отказ в регистрации: вы уже подали заявку на этот турнир.", DbHelper.RegisterForTournament(tournament, player, 16));

            DbHelper.DeleteTournament(tournament.Id);
            Assert.DoesNotContain(DbHelper.GetTournaments(), t => t.Id == tournament.Id);
        }
    }
}
