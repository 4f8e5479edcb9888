/*
 * Pairs one group id with its SVN access data and a list of applications.
 */
using System.Collections.Generic;

namespace vCloudPublics.DTOs
{
    public class GroupConfigDTO
    {
        public string Id { get; set; }

        public SvnAccessDataDTO SvnAccess { get; set; }

        public IList<ApplicationDTO> Applications { get; set; }

        /// <summary>
        /// Starting with an empty list lets callers add applications without a null check.
        /// </summary>
        public GroupConfigDTO()
        {
            Applications = new List<ApplicationDTO>();
        }
    }
}
