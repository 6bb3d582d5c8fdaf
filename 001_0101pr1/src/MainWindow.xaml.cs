/*
 * Shows the catalog and the signed-in user's cart, sending each catalog double-click and cart
 * button to DbHelper and then reloading the cart from the database so the list and total match the
 * stored rows. Checkout reads the cart again, refuses an empty one, and opens OrderWindow as a
 * modal dialog.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using _0101pr1.Data;
using _0101pr1.Models;

namespace _0101pr1
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set once from the sign-in window; its Id keys every cart query and change.
        /// </summary>
        private readonly User _currentUser;

        public MainWindow(User user)
        {
            InitializeComponent();
            _currentUser = user;
            CatalogList.ItemsSource = DbHelper.GetBouquets();
            RefreshCart();
        }

        private void RefreshCart()
        {
            var cart = DbHelper.GetCart(_currentUser.Id);
            CartList.ItemsSource = cart;
            // N0 drops the decimals and groups digits by the current culture, e.g. 2 × 1250 plus 1
            // × 900 gives 3400, shown as 3,400 in an English culture.
            TotalText.Text = $"Итого: {cart.Sum(i => i.TotalPrice):N0} руб.";
        }

        private void CatalogList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CatalogList.SelectedItem is not Bouquet bouquet) return;
            DbHelper.AddToCart(_currentUser.Id, bouquet.Id);
            RefreshCart();
        }

        private void Plus_Click(object sender, RoutedEventArgs e)
        {
            // The cart template's buttons carry their CartItem in Tag; any other sender is
            // ignored.
            if ((sender as Button)?.Tag is not CartItem item) return;
            DbHelper.ChangeQuantity(item.Id, 1);
            RefreshCart();
        }

        private void Minus_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.Tag is not CartItem item) return;
            // At Quantity 1 this brings the count to 0, and ChangeQuantity then deletes the line.
            DbHelper.ChangeQuantity(item.Id, -1);
            RefreshCart();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.Tag is not CartItem item) return;
            DbHelper.RemoveCartItem(item.Id);
            RefreshCart();
        }

        private void Checkout_Click(object sender, RoutedEventArgs e)
        {
            // The cart is read again instead of taking the displayed list, so the order uses what
            // is stored now.
            var cart = DbHelper.GetCart(_currentUser.Id);
            if (!cart.Any()) 
            { 
                MessageBox.Show("Корзина пуста!"); 
                return; 
            }
            var orderWindow = new OrderWindow(_currentUser, cart);
            // The cart is refreshed only when the dialog reports a placed order, which is when
            // CreateOrder has emptied it.
            if (orderWindow.ShowDialog() == true) RefreshCart();
        }
    }
}
