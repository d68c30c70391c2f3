/*
 * Plain data holder for a schedule's day names and its start, stop and repeat texts, with no logic
 * of its own.
 */
namespace DrareVik.Client.Module.TimeTask.ViewModels
{
    public class TimeSettingDisc
    {
        public string[] DayNames { get; set; }
        public string startDate { get; set; }
        public string stopDate { get; set; }
        public string startTime { get; set; }
        public string stopTime { get; set; }
        public string repeated { get; set; }
        public string notRepeated { get; set; }
    }
}
