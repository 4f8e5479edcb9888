/*
 * Plain data for one application entry: id, display texts, preview image path, lock flag and
 * feature level.
 */
using vCloudPublics.DTOs;

namespace vLauncher.Models
{
    public class AppInfo
    {
        public string Id { get; set; }
        public string FriendlyName { get; set; }
        public string Subtitle { get; set; }
        public string PreviewImagePath { get; set; }
        public bool Locked { get; set; }
        public FeatureLevel FeatureLevel { get; set; }
    }
}
