/*
 * Combines a user's image ids and Nextcloud credentials with a list of group configurations, each
 * carrying its own SVN access and applications.
 */
using System.Collections.Generic;

namespace vCloudPublics.DTOs
{
    public class UserConfigDTO
    {
        public string ProfileImageId { get; set; }

        public string BackgroundImageId { get; set; }

        public string NextcloudUsername { get; set; } // username for nextcloud

        public string NextcloudPassword { get; set; } // password for nextcloud

        public IList<GroupConfigDTO> Groups { get; set; }

        /// <summary>
        /// Groups starts as an empty list, so it is null only if a caller assigns null later.
        /// </summary>
        public UserConfigDTO()
        {
            Groups = new List<GroupConfigDTO>();
        }
    }
}
