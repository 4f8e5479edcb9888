/*
 * Backend answer body that carries a single string value.
 */
namespace vCloudPublics.DTOs
{
    public class StringResponse
    {
        public string String { get; set; }
    }
}
