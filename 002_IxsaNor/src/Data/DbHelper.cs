/*
 * Reads and writes the program's PostgreSQL data through Npgsql: users, games, game sessions,
 * tournaments and the registrations that link users to sessions and tournaments. Each public
 * method stands alone. It opens its own connection from ConnStr, runs one or two parameterized
 * commands and disposes everything before returning, so calls share no state beyond that constant.
 * Readers map columns by ordinal, so each SELECT's column order and the matching object
 * initializer must change together. SaveUser stores passwords through HashPassword and Login
 * checks them through VerifyPassword, so both must keep the same PBKDF2 settings.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Npgsql;
using IxsaNor.Models;

namespace IxsaNor.Data
{
    public static class DbHelper
    {
        /// <summary>
        /// Every method builds a new NpgsqlConnection from this string and disposes it before
        /// returning.
        /// </summary>
        private const string ConnStr = "Host=localhost;Port=5432;Database=ixsanor;Username=postgres;Password=postgres";

        /// <summary>
        /// Returns the first user whose login matches and whose stored hash verifies against the
        /// given password, or null when nothing matches.
        /// </summary>
        public static User Login(string login, string password)
        {
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                // Only the login is used in the query; the password is never sent to the database
                // and is checked in memory against each returned hash.
                using (var cmd = new NpgsqlCommand("SELECT \"Id\", \"Login\", \"Password\", \"FullName\", \"Role\", \"BirthYear\", \"PhotoData\" FROM \"Users\" WHERE \"Login\"=@l", conn))
                {
                    cmd.Parameters.AddWithValue("l", login);
                    using (var r = cmd.ExecuteReader())
                    {
                        // Every row with this login is tried in order, so if the table held
                        // duplicate logins, the first whose hash verifies wins.
                        while (r.Read())
                        {
                            // A stored value whose second part is not valid Base64 makes
                            // VerifyPassword throw FormatException, which ends the login with an
                            // exception rather than null.
                            if (VerifyPassword(password, r.GetString(2))) return new User
                            {
                                Id = r.GetInt32(0),
                                Login = r.GetString(1),
                                Password = r.GetString(2),
                                FullName = r.GetString(3),
                                Role = r.GetString(4),
                                BirthYear = r.GetInt32(5),
                                PhotoData = r.IsDBNull(6) ? null : (byte[])r["PhotoData"]
                            };
                        }
                    }
                }
            }
            // Reached both when no row has this login and when every row's hash fails to verify;
            // the caller cannot tell these apart.
            return null;
        }

        // Пароль хранится как "соль:хеш" (PBKDF2-SHA512), в Base64
        private static string HashPassword(string password)
        {
            // A fresh 16-byte salt per call means hashing the same password twice gives different
            // stored strings; only VerifyPassword can compare them.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            // The 16-byte salt encodes to 24 Base64 characters and the 32-byte hash to 44, so the
            // stored string is 69 characters. Base64 never contains ':', so the separator splits
            // it into exactly two parts. The iteration count, algorithm and length must match
            // VerifyPassword, or every existing hash stops verifying.
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA512, 32));
        }

        /// <summary>
        /// Rebuilds the hash from the password and the stored salt and compares it with the stored
        /// hash, returning false when the value does not split into exactly two parts.
        /// </summary>
        private static bool VerifyPassword(string password, string stored)
        {
            string[] parts = stored.Split(':');
            // FixedTimeEquals takes the same time wherever the byte arrays first differ, and
            // returns false on a length mismatch instead of throwing.
            return parts.Length == 2 && CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(parts[1]),
                Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[0]), 100000, HashAlgorithmName.SHA512, 32));
        }

        /// <summary>
        /// Loads every user ordered by Id, including the stored salt:hash string in Password and
        /// null PhotoData where the column is NULL.
        /// </summary>
        public static List<User> GetUsers()
        {
            List<User> list = new List<User>();
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand("SELECT \"Id\", \"Login\", \"Password\", \"FullName\", \"Role\", \"BirthYear\", \"PhotoData\" FROM \"Users\" ORDER BY \"Id\"", conn))
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            list.Add(new User
                            {
                                Id = r.GetInt32(0),
                                Login = r.GetString(1),
                                Password = r.GetString(2),
                                FullName = r.GetString(3),
                                Role = r.GetString(4),
                                BirthYear = r.GetInt32(5),
                                PhotoData = r.IsDBNull(6) ? null : (byte[])r["PhotoData"]
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// An Id of 0 means a new row and any other Id updates that row; an update whose Id matches
        /// no row changes nothing and raises no error.
        /// </summary>
        public static void SaveUser(User u)
        {
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                // On update, @p is DBNull when the caller leaves Password empty, so COALESCE keeps
                // the current hash. On insert, an empty password is hashed like any other value.
                string sql = u.Id == 0
                    ? "INSERT INTO \"Users\" (\"Login\", \"Password\", \"FullName\", \"Role\", \"BirthYear\", \"PhotoData\") VALUES (@l, @p, @fn, @r, @by, @ph)"
                    : "UPDATE \"Users\" SET \"Login\"=@l, \"Password\"=COALESCE(@p, \"Password\"), \"FullName\"=@fn, \"Role\"=@r, \"BirthYear\"=@by, \"PhotoData\"=@ph WHERE \"Id\"=@id";
                
                using (var cmd = new NpgsqlCommand(sql, conn))
                {
                    // Only the UPDATE text contains @id, so the parameter is added just for
                    // existing users.
                    if (u.Id != 0) cmd.Parameters.AddWithValue("id", u.Id);
                    cmd.Parameters.AddWithValue("l", u.Login);
                    // пустой пароль при изменении пользователя оставляет прежний
                    cmd.Parameters.AddWithValue("p", u.Id != 0 && u.Password == "" ? DBNull.Value : (object)HashPassword(u.Password));
                    cmd.Parameters.AddWithValue("fn", u.FullName);
                    cmd.Parameters.AddWithValue("r", u.Role);
                    cmd.Parameters.AddWithValue("by", u.BirthYear);
                    // The object cast lets ?? pick DBNull.Value for a missing photo, so the column
                    // is written as SQL NULL.
                    cmd.Parameters.AddWithValue("ph", (object)u.PhotoData ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deleting an Id that does not exist affects zero rows and returns normally.
        /// </summary>
        public static void DeleteUser(int id)
        {
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand("DELETE FROM \"Users\" WHERE \"Id\"=@id", conn))
                {
                    cmd.Parameters.AddWithValue("id", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Loads every game ordered by Id; PhotoData is null where the column is NULL, and every
        /// other column is read with a typed getter.
        /// </summary>
        public static List<BoardGame> GetGames()
        {
            List<BoardGame> list = new List<BoardGame>();
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand("SELECT \"Id\", \"Title\", \"Category\", \"Genre\", \"Theme\", \"AgeLimit\", \"Description\", \"IsExclusive\", \"RentPrice\", \"PhotoData\" FROM \"Games\" ORDER BY \"Id\"", conn))
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            list.Add(new BoardGame
                            {
                                Id = r.GetInt32(0),
                                Title = r.GetString(1),
                                Category = r.GetString(2),
                                Genre = r.GetString(3),
                                Theme = r.GetString(4),
                                AgeLimit = r.GetInt32(5),
                                Description = r.GetString(6),
                                IsExclusive = r.GetBoolean(7),
                                RentPrice = r.GetDecimal(8),
                                PhotoData = r.IsDBNull(9) ? null : (byte[])r["PhotoData"]
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Inserts a new game; the database assigns the Id, and g.Id is neither sent nor updated.
        /// </summary>
        public static void AddGame(BoardGame g)
        {
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                string sql = "INSERT INTO \"Games\" (\"Title\", \"Category\", \"Genre\", \"Theme\", \"AgeLimit\", \"Description\", \"IsExclusive\", \"RentPrice\", \"PhotoData\") VALUES (@t, @c, @g, @th, @age, @d, @ex, @rp, @ph)";
                using (var cmd = new NpgsqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("t", g.Title);
                    cmd.Parameters.AddWithValue("c", g.Category);
                    cmd.Parameters.AddWithValue("g", g.Genre);
                    cmd.Parameters.AddWithValue("th", g.Theme);
                    cmd.Parameters.AddWithValue("age", g.AgeLimit);
                    cmd.Parameters.AddWithValue("d", g.Description);
                    cmd.Parameters.AddWithValue("ex", g.IsExclusive);
                    cmd.Parameters.AddWithValue("rp", g.RentPrice);
                    cmd.Parameters.AddWithValue("ph", (object)g.PhotoData ?? DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void DeleteGame(int id)
        {
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand("DELETE FROM \"Games\" WHERE \"Id\"=@id", conn))
                {
                    cmd.Parameters.AddWithValue("id", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Loads sessions ordered by start time, each with its master's name and its current number
        /// of registrations.
        /// </summary>
        public static List<GameSession> GetSessions()
        {
            List<GameSession> list = new List<GameSession>();
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                // The inner JOIN drops any session whose MasterId has no matching user. The
                // correlated subquery counts that session's registrations, giving 0 rather than
                // NULL when there are none.
                string q = @"SELECT s.""Id"", s.""StartTime"", s.""MasterId"", u.""FullName"", s.""MinPlayers"", s.""MaxPlayers"", s.""GamesList"",
                            (SELECT COUNT(*) FROM ""SessionRegistrations"" sr WHERE sr.""SessionId"" = s.""Id"") 
                            FROM ""GameSessions"" s JOIN ""Users"" u ON s.""MasterId"" = u.""Id"" ORDER BY s.""StartTime""";
                using (var cmd = new NpgsqlCommand(q, conn))
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // COUNT(*) comes back as bigint, so it is read as Int64 and narrowed
                            // with Convert.ToInt32, which throws OverflowException above int
                            // range.
                            list.Add(new GameSession
                            {
                                Id = r.GetInt32(0),
                                StartTime = r.GetDateTime(1),
                                MasterId = r.GetInt32(2),
                                MasterName = r.GetString(3),
                                MinPlayers = r.GetInt32(4),
                                MaxPlayers = r.GetInt32(5),
                                GamesList = r.GetString(6),
                                CurrentPlayers = Convert.ToInt32(r.GetInt64(7))
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Inserts the values as given; nothing here checks that minP is at most maxP or that
        /// masterId names a user.
        /// </summary>
        public static void AddSession(DateTime start, int masterId, int minP, int maxP, string games)
        {
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                string q = "INSERT INTO \"GameSessions\" (\"StartTime\", \"MasterId\", \"MinPlayers\", \"MaxPlayers\", \"GamesList\") VALUES (@st, @m, @min, @max, @g)";
                using (var cmd = new NpgsqlCommand(q, conn))
                {
                    cmd.Parameters.AddWithValue("st", start);
                    cmd.Parameters.AddWithValue("m", masterId);
                    cmd.Parameters.AddWithValue("min", minP);
                    cmd.Parameters.AddWithValue("max", maxP);
                    cmd.Parameters.AddWithValue("g", games);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reports the outcome as one of three message strings (full, already registered, success)
        /// rather than throwing.
        /// </summary>
        public static string RegisterForSession(int sessionId, int userId, int maxPlayers, int currentPlayers)
        {
            // The capacity test uses the caller's counts without re-reading the database. With
            // maxPlayers 6 and currentPlayers 6, the method refuses before opening a connection.
            // With 5, it goes on to the duplicate check.
            if (currentPlayers >= maxPlayers) 
                return "Отказ: достигнуто максимальное количество участников игротеки.";

            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                // Any existing row for this session and user, counted on the same connection as
                // the insert, means the user is refused.
                using (var checkCmd = new NpgsqlCommand("SELECT COUNT(*) FROM \"SessionRegistrations\" WHERE \"SessionId\"=@s AND \"UserId\"=@u", conn))
                {
                    checkCmd.Parameters.AddWithValue("s", sessionId);
                    checkCmd.Parameters.AddWithValue("u", userId);
                    long c = Convert.ToInt64(checkCmd.ExecuteScalar());
                    if (c > 0) return "Отказ: вы уже зарегистрированы на эту игротеку.";
                }

                // Reached only after both checks pass; one row is added per registration.
                using (var insCmd = new NpgsqlCommand("INSERT INTO \"SessionRegistrations\" (\"SessionId\", \"UserId\") VALUES (@s, @u)", conn))
                {
                    insCmd.Parameters.AddWithValue("s", sessionId);
                    insCmd.Parameters.AddWithValue("u", userId);
                    insCmd.ExecuteNonQuery();
                }
            }
            return "Успешно! Вы записаны на игротеку.";
        }

        /// <summary>
        /// Loads tournaments ordered by event time, joining the game title and master name. A
        /// tournament whose game or master row is missing is left out by the inner joins.
        /// </summary>
        public static List<Tournament> GetTournaments()
        {
            List<Tournament> list = new List<Tournament>();
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                string q = @"SELECT t.""Id"", t.""EventDateTime"", t.""AgeLimit"", t.""GameId"", g.""Title"", t.""Price"", t.""MasterId"", u.""FullName""
                            FROM ""Tournaments"" t 
                            JOIN ""Games"" g ON t.""GameId"" = g.""Id""
                            JOIN ""Users"" u ON t.""MasterId"" = u.""Id"" ORDER BY t.""EventDateTime""";
                using (var cmd = new NpgsqlCommand(q, conn))
                {
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            list.Add(new Tournament
                            {
                                Id = r.GetInt32(0),
                                EventDateTime = r.GetDateTime(1),
                                AgeLimit = r.GetInt32(2),
                                GameId = r.GetInt32(3),
                                GameTitle = r.GetString(4),
                                Price = r.GetDecimal(5),
                                MasterId = r.GetInt32(6),
                                MasterName = r.GetString(7)
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Inserts the values as given; gameId and masterId are not checked here against existing
        /// games or users.
        /// </summary>
        public static void AddTournament(DateTime dt, int ageLimit, int gameId, decimal price, int masterId)
        {
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                string q = "INSERT INTO \"Tournaments\" (\"EventDateTime\", \"AgeLimit\", \"GameId\", \"Price\", \"MasterId\") VALUES (@dt, @age, @gid, @pr, @mid)";
                using (var cmd = new NpgsqlCommand(q, conn))
                {
                    cmd.Parameters.AddWithValue("dt", dt);
                    cmd.Parameters.AddWithValue("age", ageLimit);
                    cmd.Parameters.AddWithValue("gid", gameId);
                    cmd.Parameters.AddWithValue("pr", price);
                    cmd.Parameters.AddWithValue("mid", masterId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public static void DeleteTournament(int id)
        {
            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand("DELETE FROM \"Tournaments\" WHERE \"Id\"=@id", conn))
                {
                    cmd.Parameters.AddWithValue("id", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Checks age, then an existing application, then inserts; each refusal returns its own
        /// message and touches the database no further.
        /// </summary>
        public static string RegisterForTournament(Tournament t, User u, int enteredAge)
        {
            // The check uses the age the user typed, not BirthYear. With enteredAge 12 and
            // AgeLimit 16 it refuses; with 16 and 16 it passes, since the limit is inclusive.
            if (enteredAge < t.AgeLimit)
                return $"Отказ в регистрации: ваш возраст ({enteredAge} лет) меньше возрастного ограничения турнира ({t.AgeLimit}+).";

            using (var conn = new NpgsqlConnection(ConnStr))
            {
                conn.Open();
                // A prior row for this tournament and user makes any later attempt a refusal, so
                // each user holds at most one application made through this method.
                using (var checkCmd = new NpgsqlCommand("SELECT COUNT(*) FROM \"TournamentRegistrations\" WHERE \"TournamentId\"=@tid AND \"UserId\"=@uid", conn))
                {
                    checkCmd.Parameters.AddWithValue("tid", t.Id);
                    checkCmd.Parameters.AddWithValue("uid", u.Id);
                    long c = Convert.ToInt64(checkCmd.ExecuteScalar());
                    if (c > 0) return "Отказ в регистрации: вы уже подали заявку на этот турнир.";
                }

                // The player's name and entered age are copied into the registration row, so later
                // edits to the user do not change it.
                using (var insCmd = new NpgsqlCommand("INSERT INTO \"TournamentRegistrations\" (\"TournamentId\", \"UserId\", \"PlayerFullName\", \"PlayerAge\") VALUES (@tid, @uid, @fn, @age)", conn))
                {
                    insCmd.Parameters.AddWithValue("tid", t.Id);
                    insCmd.Parameters.AddWithValue("uid", u.Id);
                    insCmd.Parameters.AddWithValue("fn", u.FullName);
                    insCmd.Parameters.AddWithValue("age", enteredAge);
                    insCmd.ExecuteNonQuery();
                }
            }
            // The confirmation names the player and the game and shows the event time in
            // day.month.year hour:minute form.
            return $"Регистрация подтверждена!\nУчастник: {u.FullName}\nТурнир по игре: «{t.GameTitle}» ({t.EventDateTime:dd.MM.yyyy HH:mm})";
        }
    }
}
