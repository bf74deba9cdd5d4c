namespace MELMEVEX_AppCoreResources.Core
{
    /// <summary>
    /// Base of a product's common data. The settings dialog holds an AppCommon of this type and
    /// copies the product's definition into <see cref="software"/>.
    /// </summary>
    public class AppCommon
    {
        public SoftwareDefinition software;
    }
}
