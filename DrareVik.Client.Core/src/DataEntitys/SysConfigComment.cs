namespace DrareVik.Client.Core.DataEntitys
{
    /// <summary>
    /// How a system setting is edited: the JSON held in SysConfig.Comment. Type is "bool", "string", "list" or "int";
    /// Title is keyed by language code.
    /// </summary>
    public class SysConfigComment
    {
        public string Type { get; set; }
        public string Pattern { get; set; }
        public string Default { get; set; }
        public List<string> List { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public string Group { get; set; }
        public bool Admin { get; set; }
        public bool Super { get; set; }
        public bool Auto { get; set; }
        public int Index { get; set; }
        public Dictionary<string, string> Title { get; set; }
    }
}
