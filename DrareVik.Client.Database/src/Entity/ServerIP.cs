/*
 * Maps the server_ip table: each row holds one server address with its port and the time stored in
 * online_time, keyed by Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("server_ip")]
    public class ServerIP
    {
        [Key]
        public int Id { get; set; }

        [Column("ip_address")]
        public string IpAddress { get; set; }

        [Column("port")]
        public int Port { get; set; }

        [Column("online_time")]
        public DateTime online_time { get; set; }
    }
}
