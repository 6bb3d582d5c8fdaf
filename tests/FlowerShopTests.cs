/*
 * Integration tests for the flower shop data layer against its database: registration and login,
 * the bouquet catalogue, cart quantity handling and checkout. Each test registers a fresh user
 * with a Guid login, so carts and orders never overlap between tests. Bouquets come from the
 * seeded catalogue by list position. Checkout is checked by querying the Orders table directly
 * over Npgsql.
 */
using System;
using System.Linq;
using _0101pr1.Data;
using _0101pr1.Models;
using Npgsql;
using Xunit;

namespace Tests
{
    public class FlowerShopTests
    {
        /// <summary>
        /// Register returns the stored user, so the Id can be used without reloading.
        /// </summary>
        private static User NewUser() => DbHelper.Register(new User
        {
            Login = "user-" + Guid.NewGuid(), Password = "secret", FullName = "Петров Пётр", Phone = "+7 900 123-45-67", Address = "ул. Ленина, д. 1, кв. 2"
        });

        /// <summary>
        /// Takes a bouquet by its list position, which assumes at least two seeded bouquets and the
        /// same order from GetBouquets on each call.
        /// </summary>
        private static Bouquet Bouquet(int index) => DbHelper.GetBouquets()[index];

        [Fact]
        public void RegisteredUserLogsIn()
        {
            var user = NewUser();
            var logged = DbHelper.Login(user.Login, "secret");
            Assert.NotNull(logged);
            Assert.Equal(user.Id, logged.Id);
            // The password on the logged-in user is not the plain text that was registered.
            Assert.NotEqual("secret", logged.Password);
            Assert.Equal(("Петров Пётр", "+7 900 123-45-67", "ул. Ленина, д. 1, кв. 2"), (logged.FullName, logged.Phone, logged.Address));
        }

        [Fact]
        public void WrongPasswordIsRefusedAndLoginIsTaken()
        {
            var user = NewUser();
            Assert.Null(DbHelper.Login(user.Login, "wrong"));
            Assert.True(DbHelper.IsLoginTaken(user.Login));
            Assert.False(DbHelper.IsLoginTaken("free-" + Guid.NewGuid()));
        }

        [Fact]
        public void CatalogueListsSeededBouquets()
        {
            var names = DbHelper.GetBouquets().Select(b => b.Name).ToList();
            Assert.Contains("Красные розы", names);
            Assert.Contains("Весенние тюльпаны", names);
            Assert.Contains("Полевые ромашки", names);
        }

        [Fact]
        public void AddingBouquetTwiceGivesOneRowOfTwo()
        {
            var user = NewUser();
            var bouquet = Bouquet(0);
            DbHelper.AddToCart(user.Id, bouquet.Id);
            // Adding the same bouquet again raises that row's quantity instead of adding a second
            // row. With quantity 2, TotalPrice is twice the unit price.
            DbHelper.AddToCart(user.Id, bouquet.Id);
            var item = Assert.Single(DbHelper.GetCart(user.Id));
            Assert.Equal(2, item.Quantity);
            Assert.Equal(bouquet.Price * 2, item.TotalPrice);
        }

        [Fact]
        public void PlusAndMinusChangeQuantityAndMinusAtOneRemoves()
        {
            var user = NewUser();
            DbHelper.AddToCart(user.Id, Bouquet(0).Id);
            // This is the cart row Id, which ChangeQuantity and RemoveCartItem take, not the
            // bouquet Id.
            int id = DbHelper.GetCart(user.Id)[0].Id;
            DbHelper.ChangeQuantity(id, 1);
            Assert.Equal(2, DbHelper.GetCart(user.Id)[0].Quantity);
            DbHelper.ChangeQuantity(id, -1);
            Assert.Equal(1, DbHelper.GetCart(user.Id)[0].Quantity);
            // Lowering a quantity of 1 removes the row instead of leaving it at 0.
            DbHelper.ChangeQuantity(id, -1);
            Assert.Empty(DbHelper.GetCart(user.Id));
        }

        [Fact]
        public void RemoveDeletesOnlyThatRow()
        {
            var user = NewUser();
            DbHelper.AddToCart(user.Id, Bouquet(0).Id);
            DbHelper.AddToCart(user.Id, Bouquet(1).Id);
            // Removes the first cart row. Only the second bouquet's row should remain.
            DbHelper.RemoveCartItem(DbHelper.GetCart(user.Id)[0].Id);
            Assert.Equal(Bouquet(1).Id, Assert.Single(DbHelper.GetCart(user.Id)).BouquetId);
        }

        [Fact]
        public void CheckoutWritesOrderAndEmptiesOnlyThatUsersCart()
        {
            var user = NewUser();
            var other = NewUser();
            DbHelper.AddToCart(user.Id, Bouquet(0).Id);
            // A second user's cart holds the same bouquet, to show checkout clears only the
            // ordering user's cart.
            DbHelper.AddToCart(other.Id, Bouquet(0).Id);
            // The summary and total are passed in by the caller, and the query below expects them
            // stored exactly as given.
            DbHelper.CreateOrder(user.Id, "Петров Пётр", "+7 900 123-45-67", "ул. Ленина, д. 1", "Красные розы x1", 3500m);

            using var conn = new NpgsqlConnection("Host=localhost;Port=5432;Database=01pr1;Username=postgres");
            conn.Open();
            // Orders are read straight from the table, filtered by this user's Id.
            using var cmd = new NpgsqlCommand("SELECT \"CustomerName\", \"ItemsSummary\", \"TotalAmount\" FROM \"Orders\" WHERE \"UserId\"=@u", conn);
            cmd.Parameters.AddWithValue("u", user.Id);
            using var r = cmd.ExecuteReader();
            Assert.True(r.Read());
            Assert.Equal(("Петров Пётр", "Красные розы x1", 3500m), (r.GetString(0), r.GetString(1), r.GetDecimal(2)));
            // A fresh user has exactly one order after a single checkout.
            Assert.False(r.Read());
            Assert.Empty(DbHelper.GetCart(user.Id));
            Assert.Single(DbHelper.GetCart(other.Id));
        }
    }
}
