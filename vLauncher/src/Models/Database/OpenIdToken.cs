/*
 * Stores an OpenID token set with its expiry time; IsValid says whether it can still be used.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace vLauncher.Models.Database
{
    public class OpenIdToken
    {
        [Key]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [Required]
        public string AccessToken { get; set; }

        [Required]
        public string IdentityToken { get; set; }

        [Required]
        public string RefreshToken { get; set; }


        [Required]
        public DateTime ExpiryTime { get; set; }

        [NotMapped]
        public bool IsValid { get => DateTime.Now < ExpiryTime.Subtract(TimeSpan.FromSeconds(30)); }
    }
}
