/*
 * Modal checkout form prefilled from the user's profile. On submit it checks the name, phone and
 * address against fixed patterns, builds an item summary and total from the cart list it was
 * given, writes the order through DbHelper and closes with DialogResult true so the caller
 * refreshes. The checkbox switches the address pattern and its hint between forms with and without
 * an apartment part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using _0101pr1.Data;
using _0101pr1.Models;

namespace _0101pr1
{
    /// <summary>
    /// Логика взаимодействия для OrderWindow.xaml
    /// </summary>
    public partial class OrderWindow : Window
    {
        private readonly User _user;
        /// <summary>
        /// Cart lines handed over by MainWindow; the summary and total come from this list without
        /// reading the database again.
        /// </summary>
        private readonly List<CartItem> _items;

        public OrderWindow(User user, List<CartItem> items)
        {
            InitializeComponent();
            _user = user;
            _items = items;
            NameBox.Text = user.FullName;
            PhoneBox.Text = user.Phone;
            AddressBox.Text = user.Address;
        }

        private void NoAptCheck_Changed(object sender, RoutedEventArgs e)
        {
            AddressHint.Text = NoAptCheck.IsChecked == true
                ? "Адрес (ул. [улица], д. [дом]):"
                : "Адрес (ул. [улица], д. [дом], кв. [квартира]):";
        }

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(NameBox.Text)) 
            { MessageBox.Show("Введите ФИО!"); return; }

            // Example: "+7 912 345-67-89" passes, while "+79123456789" fails; the trimmed text is
            // what gets checked and saved.
            if (!Regex.IsMatch(PhoneBox.Text.Trim(), @"^\+7 \d{3} \d{3}-\d{2}-\d{2}$")) 
            { MessageBox.Show("Телефон должен соответствовать формату:\n+7 XXX XXX-XX-XX"); return; }

            // Example: "ул. Мира, д. 5, кв. 12" matches the full pattern, and "ул. Мира, д. 5"
            // matches only when the checkbox is ticked.
            string addrPattern = NoAptCheck.IsChecked == true
                ? @"^ул\.\s+.+,\s*д\.\s*.+$"
                : @"^ул\.\s+.+,\s*д\.\s*.+,\s*кв\.\s*.+$";

            if (!Regex.IsMatch(AddressBox.Text.Trim(), addrPattern)) 
            {
                string shape = NoAptCheck.IsChecked == true
                    ? "ул. [улица], д. [дом]"
                    : "ул. [улица], д. [дом], кв. [квартира]";
                MessageBox.Show($"Адрес не соответствует шаблону:\n{shape}");
                return;
            }

            // Example: two lines give a summary like "Розы x2; Тюльпаны x1", and the total is the
            // sum of each line's price times quantity.
            string summary = string.Join("; ", _items.Select(i => $"{i.Bouquet.Name} x{i.Quantity}"));
            decimal total = _items.Sum(i => i.TotalPrice);
            DbHelper.CreateOrder(_user.Id, NameBox.Text.Trim(), PhoneBox.Text.Trim(), AddressBox.Text.Trim(), summary, total);
            MessageBox.Show("Заказ успешно оформлен!");
            DialogResult = true;
            Close();
        }
    }
}
