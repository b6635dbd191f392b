namespace Perfect.UpdateOnline.Process
{
    /// <summary>
    /// An update entry of update.xml: from OldVersion to NewVersion, in UpdateLink/ZipName.zip.
    /// </summary>
    public class UpdateFile
    {
        public string Id { get; set; }
        public string OldVersion { get; set; }
        public string NewVersion { get; set; }
        public string SoftType { get; set; }
        public string UpdateLink { get; set; }
        public string ZipName { get; set; }
    }
}
