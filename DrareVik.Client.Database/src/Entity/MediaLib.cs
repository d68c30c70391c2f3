/*
 * Maps the media_lib table: each row is a named media folder path with a description, belongs to
 * the user given by UserId and is keyed by Id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("media_lib")]
    public class MediaLib
    {
        [Key]
        public int Id { get; set; }

        [Column("user_id")]
        public int UserId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("path")]
        public string Path { get; set; }

        [Column("description")]
        public string Description { get; set; }
    }
}
