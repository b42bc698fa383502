namespace garnoren
{
    /// <summary>
    /// Status values written for each step and test case; report.exe compares them as strings.
    /// </summary>
    public static class ExecutionStatus
    {
        public const string Pass = "Pass";
        public const string Fail = "Fail";
        public const string Warning = "Warning";
    }
}
