/*
 * Maps the media_play_term table: each row links a media play list, through MediaPlayId, to one
 * terminal given by its name, IP address and port. TermId is nullable, so a row can name a
 * terminal without storing its id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("media_play_term")]
    public class MediaPlayTerm
    {
        [Key]
        [Column("id")]
        public int Id { get; set; }

        [Column("media_play_id")]
        public int MediaPlayId { get; set; }

        [Column("term_name")]
        public string TermName { get; set; }

        [Column("term_ip")]
        public string TermIp { get; set; }

        [Column("term_id")]
        public Int32? TermId { get; set; }

        [Column("port")]
        public int Port { get; set; }
    }
}
