using System.ComponentModel;

namespace GardaTra.DataModels
{
    /// <summary>
    /// One row of the result window; the grid takes its column headers from DisplayName.
    /// </summary>
    public class ResultItem
    {
        [DisplayName("ID")]
        public int Id { get; set; }

        [DisplayName("Name")]
        public string Name { get; set; }

        [DisplayName("Category")]
        public string Category { get; set; }

        [DisplayName("Result")]
        public string Result { get; set; }

        [DisplayName("Type")]
        public ResultOutcome ResultType { get; set; }
    }

    public enum ResultOutcome
    {
        Success,
        Failed,
        Error,
        Neutral
    }

    /// <summary>
    /// One line of a progress window's log list.
    /// </summary>
    public class LogEntry
    {
        public string Message { get; set; }
    }
}
