using System.Collections.Generic;

namespace vCloudPublics.DTOs
{
    /// <summary>
    /// Body of a 400 or 404 answer of the backend: one entry per error.
    /// </summary>
    public class ApiErrorDTO
    {
        public IList<ApiError> Errors { get; set; } = new List<ApiError>();
    }

    public class ApiError
    {
        public string Message { get; set; }
    }
}
