/*
 * Supplies resource names for the presentation base provider by putting a fixed prefix from
 * ResourceStrings before each requested name.
 */
using System.Text;
using Warehouse.Data;

namespace Feedback
{
    using Warehouse.Presentation;

    /// <summary>
    /// Custom resource provider.
    /// </summary>
    public sealed class ResourceNameProvider : ResourcesProviderBase
    {
        /// <summary>
        /// Creates instance.
        /// </summary>
        public ResourceNameProvider()
        {
        }

        ///<inheritdoc />
        public override string GetResourceName(string name)
        {
            // A null name yields just the prefix, since string concatenation treats null as empty.
            return ResourceStrings.GetString(-484464695) + name;
        }
    }
}
