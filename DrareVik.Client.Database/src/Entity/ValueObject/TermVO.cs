/*
 * Carries a terminal's fields for display, including its IP address, SNCode, TermRote, Voluem and
 * RelayAddress; none of these raise change notifications.
 */
using Prism.Mvvm;

namespace DrareVik.Client.Database.Entity.ValueObject
{
    public class TermVO:BindableBase
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int IdAddress { get; set; }
        public string IPAddress { get; set; }
        public string SNCode { get; set; }
        public string TermRote { get; set; }
        public int Voluem { get; set; }

        public string RelayAddress { get; set; }

    }
}
