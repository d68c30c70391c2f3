/*
 * Holds one area as a flat record, with its level and the UpperId that links it to a parent area.
 */
using Prism.Mvvm;

namespace DrareVik.Client.Database.Entity.ValueObject
{
    public class Areas:BindableBase
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public int UpperId { get; set; }
        public string Note { get; set; }
    }
}
