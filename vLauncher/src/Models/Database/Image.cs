/*
 * Stores an image with its remote Href and its LocalPath on disk.
 */
using System.ComponentModel.DataAnnotations;

namespace vLauncher.Models.Database
{
    public class Image
    {
        [Key]
        public string Id { get; set; }

        public string Href { get; set; }

        public string LocalPath { get; set; }
    }
}
