/*
 * Defines one string constant whose value is the camel-cased "nickName".
 */
namespace vCloudPublics.Constants
{
    public static class CustomScopes
    {
        public const string NickName = "nickName";
    }
}
