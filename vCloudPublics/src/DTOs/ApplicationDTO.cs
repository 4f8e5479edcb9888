/*
 * Carries application data as settable properties: an id, display texts, a lock flag, a feature
 * level and a preview image given by id and optionally embedded.
 */
namespace vCloudPublics.DTOs
{
    public class ApplicationDTO
    {
        public string Id { get; set; }
        public string FriendlyName { get; set; }
        public string Subtitel { get; set; }
        public string RepoName { get; set; }
        /// <summary>
        /// PreviewImageId and PreviewImage are set separately, and nothing here keeps them
        /// consistent.
        /// </summary>
        public string PreviewImageId { get; set; }
        public ImageDTO PreviewImage { get; set; }
        public bool Locked { get; set; }
        public FeatureLevel FeatureLevel { get; set; }
    }
}
