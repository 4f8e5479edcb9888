/*
 * Stores one user profile: its name, stored Nextcloud credentials, an active flag, and references
 * to profile and background images. Groups and both images load lazily through an injected
 * ILazyLoader. AppModel2 looks through Groups to find the SVN access for each application.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace vLauncher.Models.Database
{
    public class UserProfile
    {
        [Key]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        private readonly ILazyLoader _lazyLoader;

        [Required]
        public string ProfileName { get; set; }

        public string ProfileImageId { get; set; }

        public string BackgroundImageId { get; set; }

        public string NextcloudUsername { get; set; }

        public string NextcloudPassword { get; set; }

        /// <summary>
        /// Marks this profile as the active one.
        /// </summary>
        public bool IsActive { get; set; }

        private List<Group> groups = new();
        /// <summary>
        /// Declared virtual, unlike the other navigations, so a subclass can override it.
        /// </summary>
        public virtual List<Group> Groups { get => _lazyLoader.Load(this, ref groups); set => groups = value; }

        private Image profileImage;

        /// <summary>
        /// Both image navigations are tied to their id columns through ForeignKey, so setting
        /// ProfileImageId or BackgroundImageId selects the linked Image row.
        /// </summary>
        [ForeignKey("ProfileImageId")]
        public Image ProfileImage { get => _lazyLoader.Load(this, ref profileImage); set => profileImage = value; }

        private Image backgroundImage;

        [ForeignKey("BackgroundImageId")]
        public Image BackgroundImage { get => _lazyLoader.Load(this, ref backgroundImage); set => backgroundImage = value; }

        /// <summary>
        /// Ensures a new profile has a key and a non-null name, since ProfileName is required.
        /// </summary>
        public UserProfile()
        {
            Id = Guid.NewGuid().ToString();
            ProfileName = string.Empty;
        }

        /// <summary>
        /// Entity Framework uses this constructor when it materializes a profile, so lazy
        /// navigation loading works on loaded rows.
        /// </summary>
        public UserProfile(ILazyLoader lazyLoader)
        {
            _lazyLoader = lazyLoader;
        }
    }
}
