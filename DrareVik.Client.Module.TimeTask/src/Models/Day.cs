namespace DrareVik.Client.Module.TimeTask.Models
{
    /// <summary>
    /// The week days of a timed task's repeat, as the bits of TimeTaskInfo.RepeadWeekDays, declared Monday first:
    /// the pages pair each value with the day name at the same position.
    /// </summary>
    [Flags]
    public enum Day
    {
        Monday = 0x01,
        Tuesday = 0x02,
        Wednesday = 0x04,
        Thursday = 0x08,
        Friday = 0x10,
        Saturday = 0x20,
        Sunday = 0x40
    }
}
