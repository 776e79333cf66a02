/*
 * Holds the user ID, feature name, namespace and enabled or disabled default that the dialog's OK
 * action copies in.
 */
namespace SkyscraperClientHost.Model
{
    public enum DefaultValueTypeModel
    {
        Enabled,
        Disabled
    }
    public class TheModel
    {
        public string UserId { get; set; }
        public string FeatureName { get; set; }
        public string NamespaceName { get; set; }
        public DefaultValueTypeModel DefaultValue { get; set; }
    }
}
