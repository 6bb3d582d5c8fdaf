/*
 * Account row from the Users table, filled by sign-in or registration; its Id keys the user's cart
 * and orders.
 */
namespace _0101pr1.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
    }
}
