/*
 * Maps the conf table as simple name and value pairs, each row keyed by an integer Id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("conf")]
    public class Conf
    {
        [Key]
        public int Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
