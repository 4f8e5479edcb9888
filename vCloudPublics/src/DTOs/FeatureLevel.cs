/*
 * Lists two feature tiers; an unset FeatureLevel property defaults to Basic, value zero.
 */
namespace vCloudPublics.DTOs
{
    public enum FeatureLevel
    {
        Basic,
        Pro,
    }
}
