/*
 * One cart line with its bouquet; TotalPrice is price times quantity, e.g. 1200 × 3 = 3600, or 0
 * with no Bouquet.
 */
namespace _0101pr1.Models
{
    public class CartItem
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int BouquetId { get; set; }
        public Bouquet Bouquet { get; set; }
        public int Quantity { get; set; }
        public decimal TotalPrice => Bouquet != null ? Bouquet.Price * Quantity : 0;
    }
}
