namespace Warehouse.Sync.Common {
    using System;
    
    
    /// <summary>
    /// Clasa pentru informatii privind suportul.
    /// </summary>
    public class SupportInfo {
        
        /// <summary>
        /// UID defaults to Guid.Empty until it is set.
        /// </summary>
        private Guid aex;
        
        private string aey;
        
        private string aez;
        
        private string afa;
        
        private string afb;
        
        /// <summary>
        /// Coordinates holds the array instance itself, so a caller that changes it after setting
        /// it changes this object too. The length and order of the array are not checked here.
        /// </summary>
        private double[] afc;
        
        /// <summary>
        /// Constructor pentru Informatii despre suport.
        /// </summary>
        public SupportInfo() {
        }
        
        /// <summary>
        /// Gets or sets the UID camp private.
        /// </summary>
        public Guid UID {
            get {
                return this.aex;
            }
            set {
                this.aex = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Company camp private.
        /// </summary>
        public string Company {
            get {
                return this.aey;
            }
            set {
                this.aey = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Telephone camp private.
        /// </summary>
        public string Telephone {
            get {
                return this.aez;
            }
            set {
                this.aez = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Email camp private.
        /// </summary>
        public string Email {
            get {
                return this.afa;
            }
            set {
                this.afa = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Address camp private.
        /// </summary>
        public string Address {
            get {
                return this.afb;
            }
            set {
                this.afb = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Coordinates camp private.
        /// </summary>
        public double[] Coordinates {
            get {
                return this.afc;
            }
            set {
                this.afc = value;
            }
        }
    }
}
