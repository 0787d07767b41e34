namespace Warehouse.Sync.Common {
    
    
    /// <summary>
    /// Descriere serviciu.
    /// </summary>
    public class ServiceDescription {
        
        /// <summary>
        /// The backing fields are plain storage with no checks, so any combination of values is
        /// allowed, including a null name or description.
        /// </summary>
        private ServiceType aeq;
        
        private bool aer;
        
        private bool aes;
        
        private string aet;
        
        private string aeu;
        
        private string aev;
        
        private string aew;
        
        /// <summary>
        /// Constructor pentru Descriere serviciu.
        /// </summary>
        public ServiceDescription() {
        }
        
        /// <summary>
        /// Gets or sets the Type camp private.
        /// </summary>
        public ServiceType Type {
            get {
                return this.aeq;
            }
            set {
                this.aeq = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the IsEnabled camp private.
        /// </summary>
        public bool IsEnabled {
            get {
                return this.aer;
            }
            set {
                this.aer = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the IsBeta camp private.
        /// </summary>
        public bool IsBeta {
            get {
                return this.aes;
            }
            set {
                this.aes = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Licensing camp private.
        /// </summary>
        public string Licensing {
            get {
                return this.aet;
            }
            set {
                this.aet = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the ManagementUrl camp private.
        /// </summary>
        public string ManagementUrl {
            get {
                return this.aeu;
            }
            set {
                this.aeu = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Name camp private.
        /// </summary>
        public string Name {
            get {
                return this.aev;
            }
            set {
                this.aev = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Description camp private.
        /// </summary>
        public string Description {
            get {
                return this.aew;
            }
            set {
                this.aew = value;
            }
        }

        /// <inheritdoc/>
        public override string ToString() {
            // The specifier in the first format item has no effect on a string argument, so the
            // whole enum name is printed. Example: Type = Create-like member "X" enabled gives "X;
            // True". A value not defined in ServiceType gives a null name, which prints as an
            // empty first part.
            return string.Format("{0:3}; {1}", global::System.Enum.GetName(typeof(ServiceType), this.Type), this.IsEnabled);
        }
    }
}
