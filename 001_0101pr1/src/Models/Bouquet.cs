/*
 * Catalog bouquet; ImagePath turns an ImageName such as "rose.jpg" into "/img/rose.jpg".
 */
namespace _0101pr1.Models
{
    public class Bouquet
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public string ImageName { get; set; }
        public string ImagePath => "/img/" + ImageName;
    }
}
