/*
 * Maps the language_type table: each row pairs a language name with the name of its dictionary,
 * and is keyed by Id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("language_type")]
    public class Language
    {
        [Key]
        public int Id { get; set; }


        [Column("name")]
        public string Name { get; set; }


        [Column("dictionary_name")]
        public string DictionaryName { get; set; }
    }
}
