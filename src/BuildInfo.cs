namespace the_backrooms
{
    /// <summary>
    /// Metadata that MelonLoader reads to describe this mod.
    /// </summary>
    public static class BuildInfo
    {
        public const string Name = "the_backrooms";
        public const string Author = "Unknown";
        public const string Company = null;
        public const string Version = "1.0.0";
        public const string DownloadLink = null;
    }
}
