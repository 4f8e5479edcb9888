namespace vLauncher.Models
{
    /// <summary>
    /// One kind per IdentityModel ResponseErrorType, plus Unknown for everything else.
    /// </summary>
    public enum OpenIdErrorKind
    {
        Unknown,
        None,
        Protocol,
        Http,
        Exception,
        PolicyViolation,
    }
}
