/*
 * Holds two lists of string key/value pairs, one for waybill types and one for transport types;
 * both start null and are replaced by reference on assignment.
 */
using System;
using System.Collections.Generic;

namespace Warehouse.Sync.Common.RsGe
{
    public class RsGeWaybillSettings
    {
        /// <summary>
        /// A list of pairs rather than a dictionary, so entry order is kept and duplicate keys are
        /// allowed.
        /// </summary>
        private List<KeyValuePair<String, String>> _WaybillTypes;
        private List<KeyValuePair<String, String>> _TransportTypes;

        public RsGeWaybillSettings()
        {
        }

        public List<KeyValuePair<String, String>> WaybillTypes

        {
            get
            { return _WaybillTypes; }
            set
            { _WaybillTypes = value; }
        }

        public List<KeyValuePair<String, String>> TransportTypes

        {
            get
            { return _TransportTypes; }
            set
            { _TransportTypes = value; }
        }
    }
}
