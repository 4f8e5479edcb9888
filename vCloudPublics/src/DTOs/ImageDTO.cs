namespace vCloudPublics.DTOs
{
    /// <summary>
    /// An image the launcher downloads from Href and keeps under Id.
    /// </summary>
    public class ImageDTO
    {
        public string Id { get; set; }

        public string Href { get; set; }
    }
}
