/*
 * Maps the text_play_file table: each row is one file, given by name and path, that belongs to a
 * text play.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("text_play_file")]
    public class TextPlayFile
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The property named BroadcastStudioId holds the text_play_id column.
        /// </summary>
        [Column("text_play_id")]
        public int BroadcastStudioId { get; set; }


        [Column("file_name")]
        public string FileName { get; set; }

        [Column("file_path")]
        public string FilePath { get; set; }  
    }
}
