/*
 * Stores one launchable application: the values in the exported region, plus the launcher-only
 * install path and preview image. Groups and the preview image load lazily through an injected
 * ILazyLoader. AppModel2 wraps this record and saves InstallPath changes through the unit of work.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using vCloudPublics.DTOs;

namespace vLauncher.Models.Database
{
    public class TelnoriaApplication
    {
        [Key]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        private readonly ILazyLoader _lazyLoader;

        #region Exported Properties
        [Required]
        public string FriendlyName { get; set; }

        public string Subtitle { get; set; }

        [Required]
        public string RepoName { get; set; }

        public string PreviewImageId { get; set; }

        /// <summary>
        /// Checked by AppModel2.Start, which refuses to launch a locked application.
        /// </summary>
        public bool Locked { get; set; } = false;

        public FeatureLevel FeatureLevel { get; set; }
        #endregion

        #region Launcher only Properties

        /// <summary>
        /// Null or empty means not installed; AppModel2 sets it on install or update and clears it
        /// on delete.
        /// </summary>
        public string InstallPath { get; set; }

        private Image previewImage;
        /// <summary>
        /// PreviewImage is linked through the PreviewImageId column rather than a separate key.
        /// </summary>
        [ForeignKey("PreviewImageId")]
        public Image PreviewImage { get => _lazyLoader.Load(this, ref previewImage); set => previewImage = value; }


        #endregion

        private List<Group> groups = new();

        /// <summary>
        /// AppModel2 searches the groups of the user profile for this application to find its SVN
        /// credentials.
        /// </summary>
        public List<Group> Groups { get => _lazyLoader.Load(this, ref groups); set => groups = value; }

        public TelnoriaApplication()
        {
        }

        public TelnoriaApplication(ILazyLoader lazyLoader)
        {
            _lazyLoader = lazyLoader;
        }
    }
}
