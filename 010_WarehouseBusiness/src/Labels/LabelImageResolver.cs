using System;

namespace Warehouse.Business.Labels
{
    /// <summary>
    /// Turns the picture address an element carries into the bytes of that picture.
    /// </summary>
    public static class LabelImageResolver
    {
        /// <summary>
        /// Set by a back end, and left null otherwise. With no resolver, no picture
        /// is bound rather than failing.
        /// </summary>
        public static Func<string, byte[]> Resolve { get; set; }

        /// <summary>
        /// Blank address, no resolver, or a resolver that throws all give null, so printing goes on
        /// without the picture.
        /// </summary>
        public static byte[] Bytes(string address)
        {
            if (string.IsNullOrWhiteSpace(address)) return null;

            // A local copy, so a resolver cleared between the check and the call is not invoked as
            // null.
            var resolver = Resolve;
            if (resolver == null) return null;

            try
            {
                return resolver(address);
            }
            catch
            {
                return null;
            }
        }
    }
}
