/*
 * Maps the user table as a locally saved login, holding the user's UserId, name and password
 * alongside the row's own key id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("user")]
    public class LocalSavedUser
    {
        [Key]
        public int id { get; set; }
        
        [Column("user_id")]
        public int UserId { get; set; }
        
        [Column("name")]
        public string Name { get; set; }
        
        [Column("password")]
        public string Password { get; set; }
    }
}
