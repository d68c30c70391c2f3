/*
 * Maps the broadcast_studio_term table: each row ties a terminal, given by name, IP address and an
 * optional TermId, to a broadcast studio.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("broadcast_studio_term")]
    public class TextPlayTerm
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// This id is held as a string, while TextPlayFile keeps its matching id as an int.
        /// </summary>
        [Column("broadcast_studio_id")]
        public string BroadcastStudioId { get; set; }

        [Column("term_name")]
        public string TermName { get; set; }

        [Column("term_ip")]
        public string TermIp { get; set; }


        [Column("term_id")]
        public Int32? TermId { get; set; }
    }
}
