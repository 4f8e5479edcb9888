/*
 * Carries a user profile for reading: a required id, a primary group id, image ids with optional
 * embedded images, and Nextcloud credentials.
 */
using System.ComponentModel.DataAnnotations;

namespace vCloudPublics.DTOs
{
    public class ReadUserProfileDTO
    {
        /// <summary>
        /// Required is enforced only where data-annotation validation runs, and every other
        /// property here may be null.
        /// </summary>
        [Required]
        public string Id { get; set; }

        public string PrimaryGroupId { get; set; }

        public string ProfileImageId { get; set; }

        public string BackgroundImageId { get; set; }

        public ImageDTO ProfileImage { get; set; }

        public ImageDTO BackgroundImage { get; set; }

        public string NextcloudUsername { get; set; } // username for nextcloud

        public string NextcloudPassword { get; set; } // password for nextcloud
    }
}
