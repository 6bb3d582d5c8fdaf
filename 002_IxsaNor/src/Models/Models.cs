/*
 * Data classes for board games, sessions, tournaments and users that the windows bind to.
 * Read-only properties build display text or turn stored photo bytes into images through
 * ImageHelper. BytesToImage returns null for null or empty data, and otherwise returns a fully
 * loaded, frozen BitmapImage.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace IxsaNor.Models
{
    public class BoardGame
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string Genre { get; set; }
        public string Theme { get; set; }
        public int AgeLimit { get; set; }
        public string Description { get; set; }
        public bool IsExclusive { get; set; }
        public decimal RentPrice { get; set; }
        public byte[] PhotoData { get; set; }

        /// <summary>
        /// N0 prints the rent with no decimals and the current culture's group separator, for
        /// example 1500 as "1,500" under a comma-separating culture.
        /// </summary>
        public string ExclusiveText => IsExclusive ? $"Эксклюзив (Аренда: {RentPrice:N0} руб.)" : "Обычная (Бесплатно в клубе)";

        /// <summary>
        /// A new image is decoded on every read.
        /// </summary>
        public BitmapImage PhotoSource => ImageHelper.BytesToImage(PhotoData);
    }

    public static class ImageHelper
    {
        public static BitmapImage BytesToImage(byte[] data)
        {
            if (data == null || data.Length == 0) return null;
            var bitmap = new BitmapImage();
            using (var stream = new MemoryStream(data))
            {
                bitmap.BeginInit();
                // OnLoad makes EndInit read the whole stream right away. That lets the
                // MemoryStream be disposed when the using block ends; otherwise decoding could
                // happen later from a closed stream.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }
            // Freezing makes the bitmap unmodifiable and usable from threads other than the one
            // that created it.
            bitmap.Freeze();
            return bitmap;
        }
    }

    public class GameSession
    {
        public int Id { get; set; }
        public DateTime StartTime { get; set; }
        public int MasterId { get; set; }
        public string MasterName { get; set; }
        public int MinPlayers { get; set; }
        public int MaxPlayers { get; set; }
        public int CurrentPlayers { get; set; }
        public string GamesList { get; set; }

        /// <summary>
        /// For example, 3 current, 6 max and 2 min gives "3 / 6 (мин. 2)".
        /// </summary>
        public string ParticipantsInfo => $"{CurrentPlayers} / {MaxPlayers} (мин. {MinPlayers})";
    }

    public class Tournament
    {
        public int Id { get; set; }
        public DateTime EventDateTime { get; set; }
        public int AgeLimit { get; set; }
        public int GameId { get; set; }
        public string GameTitle { get; set; }
        public decimal Price { get; set; }
        public int MasterId { get; set; }
        public string MasterName { get; set; }
    }

    public class User
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string Role { get; set; }
        public int BirthYear { get; set; }
        public byte[] PhotoData { get; set; }

        /// <summary>
        /// Like BoardGame.PhotoSource, this is null when there is no photo.
        /// </summary>
        public BitmapImage PhotoSource => ImageHelper.BytesToImage(PhotoData);
    }
}
