/*
 * Holds only constants: sixteen attribute keys for a test case record, and two pattern strings
 * named as values for the dateFormat and durationFormat keys.
 */
namespace garnoren
{
    /// <summary>
    /// Names of the test case attributes written to the XML log and read back by report.exe.
    /// </summary>
    public static class TestCaseParam
    {
        public const string id = "id";
        public const string name = "name";
        public const string suiteName = "suiteName";
        public const string status = "status";
        public const string remarks = "remarks";
        public const string testmanager = "testmanager";
        public const string executionstarttime = "executionstarttime";
        public const string executionfinishtime = "executionfinishtime";
        public const string duration = "duration";
        public const string durationFormat = "durationFormat";
        public const string hostname = "hostname";
        public const string hostos = "hostos";
        public const string browser = "browser";
        public const string testenv = "testenv";
        public const string dateFormat = "dateFormat";
        public const string testResultsUrl = "testResultsUrl";

        /// <summary>
        /// A .NET custom date pattern with a 24-hour clock (HH) and seconds.
        /// </summary>
        public const string dateFormatValue = "yyyy-MM-dd HH:mm:ss";
        public const string durationFormatValue = "hh:mm:ss";
    }
}
