using System;

namespace Warehouse.Business.RsGe
{
    /// <summary>Error reported by the RS.ge API.</summary>
    public class RsGeException : Exception
    {
        /// <summary>
        /// Error code returned by the service together with the message.
        /// </summary>
        public int Code { get; }

        public RsGeException(int code, string message)
            : base(message)
        {
            Code = code;
        }
    }
}
