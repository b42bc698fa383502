namespace garnoren
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/ms145080.aspx
    /// </summary>
    class angiesdb
    {
    }
}
