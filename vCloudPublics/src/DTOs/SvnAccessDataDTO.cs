/*
 * Holds an SVN server address with the user name and password for it.
 */
namespace vCloudPublics.DTOs
{
    public class SvnAccessDataDTO
    {
        public string SvnServerURI { get; set; }

        public string SvnUserName { get; set; }

        public string SvnPassword { get; set; }
    }
}
