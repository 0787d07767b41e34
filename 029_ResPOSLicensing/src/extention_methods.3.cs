/*
 * Starts a Lazy's evaluation on a separate thread, builds an RSA provider from an XML key, and
 * checks a License's RSA signature against the embedded public key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using ResPOS.Licensing.Properties;


namespace ResPOS.Licensing
{
    internal static partial class extention_methods
    {
        /// <summary>
        /// Returns the same Lazy at once. Any exception from the factory is swallowed on the worker
        /// thread, and the Lazy is returned unchanged when its value already exists.
        /// </summary>
        static public Lazy<T> GetValueInBackground<T>(this Lazy<T> LV)
        {
            if (LV.IsValueCreated) return LV;
            var t = new Thread(() => {
                try
                {
                    var v = LV.Value;
                }
                catch { }
            });
            // Uses a plain new Thread, which runs as a foreground thread at below-normal priority.
            t.Priority = ThreadPriority.BelowNormal;
            t.Start();
            return LV;
        }

        internal static RSACryptoServiceProvider new_csp(string xmlkey)
        {
            RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
            csp.FromXmlString(xmlkey);
            return csp;
        }

        public static bool CheckSignature(this License L)
        {
            try
            {
                var O = L.Clone();
                // The signature covers the license serialized without its signature, so it is
                // cleared on a clone to rebuild the exact signed bytes while leaving L unchanged.
                O.RSASignature = null;

                byte[] encoded = serializer.serialize(O);

                RSACryptoServiceProvider RSA = new_csp(Resources.publickey);
                // Any exception, such as a missing signature or a failed serialization, turns into
                // false.
                return RSA.VerifyData(encoded, SHA256.Create(), L.RSASignature);
            }
            catch { return false; }
        }
    }

}
