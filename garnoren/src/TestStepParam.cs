namespace garnoren
{
    /// <summary>
    /// Column names of the step rows in the XML log.
    /// </summary>
    public static class TestStepParam
    {
        public const string number = "number";
        public const string description = "description";
        public const string remarks = "remarks";
        public const string comments = "comments";
        public const string status = "status";
        public const string jpegAttachment = "jpegAttachment";
        public const string htmlAttachment = "htmlAttachment";
    }
}
