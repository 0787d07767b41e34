namespace Warehouse.Sync.Common {
    
    
    /// <summary>
    /// Clasa pentru informatii speciale despre tabela (pentru sincronizari cloud-in).
    /// </summary>
    public class TableDescriptor {
        
        /// <summary>
        /// DateFields and BlobFields start as empty arrays, so they can be looped over without a
        /// null check. ReservedIds starts as null.
        /// </summary>
        private bool afd;
        
        private bool afe;
        
        private string[] aff;
        
        private string[] afg = new string[0];
        
        private string[] afh = new string[0];
        
        private readonly string afi;
        
        private readonly string afj;
        
        private string afk;
        
        private readonly ForeignIdDescriptor[] afl;
        
        /// <summary>
        /// Constructor pentru informatii speciale despre o tabela.
        /// </summary>
        /// <param name="table">
        /// Parametru de tip string.
        /// </param>
        /// <param name="idField">
        /// Parametru de tip string.
        /// </param>
        /// <param name="foreignIds">
        /// Parametru de tip ForeignIdDescriptor[].
        /// </param>
        public TableDescriptor(string table, string idField, params ForeignIdDescriptor[] foreignIds) {
            // Table, IdField and ForeignIds are fixed at construction. With no foreignIds passed,
            // params gives an empty array, but an explicit null is stored as null.
            this.afi = table;
            this.afj = idField;
            this.afl = foreignIds;
        }
        
        /// <summary>
        /// Gets or sets the CustomIdGeneration camp private.
        /// </summary>
        /// <value>
        /// Valoarea pentru CustomIdGeneration.
        /// </value>
        public bool CustomIdGeneration {
            get {
                return this.afd;
            }
            set {
                this.afd = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the IsMandatory camp private.
        /// </summary>
        public bool IsMandatory {
            get {
                return this.afe;
            }
            set {
                this.afe = value;
            }
        }
        
        /// <summary>
        /// Sets the ReservedIds to a single id.
        /// </summary>
        public string ReservedId {
            // This is write-only. Each set replaces the whole ReservedIds array with a one-element
            // array, discarding the ids that were there. Example: setting "0" gives { "0" }.
            set {
                this.ReservedIds = new string[] {
                        value};
            }
        }
        
        /// <summary>
        /// Gets or sets the ReservedIds camp private.
        /// </summary>
        /// <value>
        /// Valoarea pentru ReservedIds.
        /// </value>
        public string[] ReservedIds {
            // The array is returned without a copy, so callers can change the descriptor's
            // contents.
            get {
                return this.aff;
            }
            set {
                this.aff = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the DateFields camp private.
        /// </summary>
        public string[] DateFields {
            get {
                return this.afg;
            }
            set {
                this.afg = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the BlobFields camp private.
        /// </summary>
        public string[] BlobFields {
            get {
                return this.afh;
            }
            set {
                this.afh = value;
            }
        }
        
        /// <summary>
        /// Gets the Table camp private.
        /// </summary>
        public string Table {
            get {
                return this.afi;
            }
        }
        
        /// <summary>
        /// Gets the IdField camp private.
        /// </summary>
        public string IdField {
            get {
                return this.afj;
            }
        }
        
        /// <summary>
        /// Gets or sets the TrackUpdateDataField camp private.
        /// </summary>
        public string TrackUpdateDataField {
            get {
                return this.afk;
            }
            set {
                this.afk = value;
            }
        }
        
        /// <summary>
        /// Gets the ForeignIds camp private.
        /// </summary>
        public ForeignIdDescriptor[] ForeignIds {
            get {
                return this.afl;
            }
        }
    }
}
