/*
 * Stores one group entity: its SVN server address and credentials, plus the applications and
 * members it links to. Both collections load lazily through an injected ILazyLoader. AppModel2
 * reads the server URI and credentials to build the SVN repository path for an application.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.ComponentModel.DataAnnotations;

namespace vLauncher.Models.Database
{
    public class Group
    {
        /// <summary>
        /// A new GUID string is assigned at construction, so new groups have a key before they are
        /// saved.
        /// </summary>
        [Key]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        private readonly ILazyLoader _lazyLoader;

        public string SvnServerUri { get; set; }

        public string SvnUsername { get; set; }

        public string SvnPassword { get; set; }

        private List<TelnoriaApplication> _applications = new();
        public List<TelnoriaApplication> Applications
        {
            get => _lazyLoader.Load(this, ref _applications);
            set => _applications = value;
        }

        private List<UserProfile> _members = new();
        public List<UserProfile> Members
        {
            get => _lazyLoader.Load(this, ref _members);
            set => _members = value;
        }

        public Group( )
        {
        }

        /// <summary>
        /// Entity Framework uses this constructor when it materializes a group, so navigation reads
        /// can load related rows on demand.
        /// </summary>
        public Group(ILazyLoader lazyLoader)
        {
            _lazyLoader = lazyLoader;
        }
    }
}
