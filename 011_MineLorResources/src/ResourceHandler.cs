using Warehouse.Presentation;

namespace MineLor.Resources
{
    public class ResourceHandler : ResourcesProviderBase
    {
        private const string ASSEMBLY_ROOT_NAMESPACE = "MineLor.Resources";

        public override string GetResourceName(string resource)
        {
            // Embedded resource names are prefixed with the root namespace, e.g. "logo.png" →
            // "MineLor.Resources.logo.png".
            return string.Concat(ASSEMBLY_ROOT_NAMESPACE, ".", resource);
        }
    }
}
