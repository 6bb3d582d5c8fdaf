/*
 * Wraps PostgreSQL access for users, bouquets, cart lines and orders, with each database method
 * opening its own connection from ConnStr, running parameterized commands and disposing everything
 * on return, so calls share no state beyond the database. Register stores passwords as a salted
 * PBKDF2 hash, and Login checks them by deriving the hash again. AddToCart increments an existing
 * line for the same user and bouquet instead of inserting a second one, ChangeQuantity deletes a
 * line whose count drops to zero or below, and CreateOrder empties the user's cart after writing
 * the order row.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using _0101pr1.Models;
using Npgsql;

namespace _0101pr1.Data
{
    public static class DbHelper
    {
        /// <summary>
        /// Shared by each database method; identifiers in the SQL below are double-quoted because
        /// PostgreSQL would otherwise fold the mixed-case table and column names to lower case.
        /// </summary>
        private const string ConnStr = "Host=localhost;Port=5432;Database=01pr1;Username=postgres;Password=YOUR_PASSWORD";

        public static User Login(string login, string password)
        {
            using var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            // The row is looked up by login alone because the stored password is salted and can't
            // be matched in SQL; the column order here fixes the ordinals read below.
            string sql = "SELECT \"Id\", \"Login\", \"Password\", \"FullName\", \"Phone\", \"Address\" FROM \"Users\" WHERE \"Login\"=@l";
            using var cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("l", login);
            using var r = cmd.ExecuteReader();
            // If no row matches, Read returns false and the method returns null without calling
            // VerifyPassword; only the first matching row is ever read.
            if (r.Read() && VerifyPassword(password, r.GetString(2))) return new User
            {
                Id = r.GetInt32(0), Login = r.GetString(1), Password = r.GetString(2),
                FullName = r.GetString(3), Phone = r.GetString(4), Address = r.GetString(5)
            };
            return null;
        }

        // Пароль хранится как "соль:хеш" (PBKDF2-SHA512), в Base64
        private static string HashPassword(string password)
        {
            // A fresh 16-byte salt per call means the same password gives a different stored
            // string each time; 16 bytes encode to 24 Base64 characters and the 32-byte hash to
            // 44, so the stored value is 69 characters long.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA512, 32));
        }

        private static bool VerifyPassword(string password, string stored)
        {
            // Base64 never contains a colon, so a well-formed value splits into exactly salt and
            // hash; anything else fails the length check and returns false.
            string[] parts = stored.Split(':');
            // The salt, 100000 iterations, SHA512 and 32-byte length must all match HashPassword,
            // or every stored password stops verifying; FixedTimeEquals takes the same time
            // wherever the bytes differ.
            return parts.Length == 2 && CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(parts[1]),
                Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[0]), 100000, HashAlgorithmName.SHA512, 32));
        }

        public static bool IsLoginTaken(string login)
        {
            using var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            using var cmd = new NpgsqlCommand("SELECT COUNT(*) FROM \"Users\" WHERE \"Login\"=@l", conn);
            cmd.Parameters.AddWithValue("l", login);
            // COUNT(*) comes back from PostgreSQL as a 64-bit bigint, hence ToInt64.
            return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
        }

        public static User Register(User u)
        {
            using var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            // RETURNING hands back the generated Id, so one round trip both inserts the row and
            // gives ExecuteScalar the new key.
            string sql = "INSERT INTO \"Users\" (\"Login\", \"Password\", \"FullName\", \"Phone\", \"Address\") VALUES (@l, @p, @fn, @ph, @ad) RETURNING \"Id\"";
            using var cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("l", u.Login);
            cmd.Parameters.AddWithValue("p", HashPassword(u.Password));
            cmd.Parameters.AddWithValue("fn", u.FullName);
            cmd.Parameters.AddWithValue("ph", u.Phone);
            cmd.Parameters.AddWithValue("ad", u.Address);
            // The caller's object gets its Id and is returned as is; its Password property is not
            // replaced by the hash.
            u.Id = Convert.ToInt32(cmd.ExecuteScalar());
            return u;
        }

        public static List<Bouquet> GetBouquets()
        {
            var list = new List<Bouquet>();
            using var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            using var cmd = new NpgsqlCommand("SELECT \"Id\", \"Name\", \"Price\", \"ImageName\" FROM \"Bouquets\" ORDER BY \"Id\"", conn);
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add(new Bouquet
            {
                Id = r.GetInt32(0), Name = r.GetString(1),
                Price = r.GetDecimal(2), ImageName = r.GetString(3)
            });
            return list;
        }

        public static List<CartItem> GetCart(int userId)
        {
            var list = new List<CartItem>();
            using var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            // The join gives each cart line its bouquet's name, price and image for display and
            // TotalPrice; an inner join leaves out cart lines whose bouquet row no longer exists.
            string sql = @"SELECT c.""Id"", c.""UserId"", c.""BouquetId"", c.""Quantity"", b.""Name"", b.""Price"", b.""ImageName""
                               FROM ""CartItems"" c
                               JOIN ""Bouquets"" b ON c.""BouquetId"" = b.""Id""
                               WHERE c.""UserId"" = @uid ORDER BY c.""Id""";
            using var cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("uid", userId);
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add(new CartItem
            {
                Id = r.GetInt32(0), UserId = r.GetInt32(1), BouquetId = r.GetInt32(2), Quantity = r.GetInt32(3),
                Bouquet = new Bouquet { Id = r.GetInt32(2), Name = r.GetString(4), Price = r.GetDecimal(5), ImageName = r.GetString(6) }
            });
            return list;
        }

        public static void AddToCart(int userId, int bouquetId)
        {
            using var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            using var check = new NpgsqlCommand("SELECT \"Id\" FROM \"CartItems\" WHERE \"UserId\"=@u AND \"BouquetId\"=@b", conn);
            check.Parameters.AddWithValue("u", userId);
            check.Parameters.AddWithValue("b", bouquetId);
            // ExecuteScalar returns null when this user has no line for this bouquet yet.
            object existing = check.ExecuteScalar();
            // Example: the first add inserts Quantity 1, and a second add of the same bouquet
            // updates that row to 2 instead of adding another.
            if (existing != null)
            {
                using var upd = new NpgsqlCommand("UPDATE \"CartItems\" SET \"Quantity\" = \"Quantity\" + 1 WHERE \"Id\"=@id", conn);
                upd.Parameters.AddWithValue("id", Convert.ToInt32(existing));
                upd.ExecuteNonQuery();
            }
            else
            {
                using var ins = new NpgsqlCommand("INSERT INTO \"CartItems\" (\"UserId\", \"BouquetId\", \"Quantity\") VALUES (@u, @b, 1)", conn);
                ins.Parameters.AddWithValue("u", userId);
                ins.Parameters.AddWithValue("b", bouquetId);
                ins.ExecuteNonQuery();
            }
        }

        public static void ChangeQuantity(int cartItemId, int delta)
        {
            using var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            using var cmd = new NpgsqlCommand(
                "UPDATE \"CartItems\" SET \"Quantity\" = \"Quantity\" + @d WHERE \"Id\"=@id RETURNING \"Quantity\"", conn);
            cmd.Parameters.AddWithValue("d", delta);
            cmd.Parameters.AddWithValue("id", cartItemId);
            // If no row has this Id, ExecuteScalar returns null and Convert.ToInt32(null) gives 0,
            // so RemoveCartItem runs and deletes nothing.
            int newQty = Convert.ToInt32(cmd.ExecuteScalar());
            // Example: Quantity 1 with delta -1 becomes 0 and the line is deleted, so the cart
            // never shows a zero count; the delete uses a second connection.
            if (newQty <= 0) RemoveCartItem(cartItemId);
        }

        public static void RemoveCartItem(int cartItemId)
        {
            using var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            using var cmd = new NpgsqlCommand("DELETE FROM \"CartItems\" WHERE \"Id\"=@id", conn);
            cmd.Parameters.AddWithValue("id", cartItemId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The summary text and total come from the caller and are stored as given; nothing is
        /// recomputed from the cart here.
        /// </summary>
        public static void CreateOrder(int userId, string name, string phone, string address, string summary, decimal total)
        {
            using var conn = new NpgsqlConnection(ConnStr);
            conn.Open();
            string sql = "INSERT INTO \"Orders\" (\"UserId\", \"CustomerName\", \"Phone\", \"Address\", \"ItemsSummary\", \"TotalAmount\") VALUES (@u, @n, @p, @a, @s, @t)";
            using var cmd = new NpgsqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("u", userId);
            cmd.Parameters.AddWithValue("n", name);
            cmd.Parameters.AddWithValue("p", phone);
            cmd.Parameters.AddWithValue("a", address);
            cmd.Parameters.AddWithValue("s", summary);
            cmd.Parameters.AddWithValue("t", total);
            cmd.ExecuteNonQuery();
            // The cart is cleared only after the order insert has returned; if the insert throws,
            // the cart lines stay in place.
            using var clear = new NpgsqlCommand("DELETE FROM \"CartItems\" WHERE \"UserId\"=@u", conn);
            clear.Parameters.AddWithValue("u", userId);
            clear.ExecuteNonQuery();
        }
    }
}
