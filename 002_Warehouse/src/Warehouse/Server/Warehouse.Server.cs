/*
 * Abstract base that every server plugin derives from, declared as a Mono.Addins extension point
 * so plugins are found by path. Subclasses implement Configure, Start, Stop and Reinit, and report
 * their outcome through IsRunning and LastError. They describe the settings they take through
 * paired Uses*, label and default properties, which return false or null apart from
 * DefaultFtpPort. As an ILicenseConsumer, the class reports Valid only while the protected license
 * field is set.
 */
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Business;
using System.Security.Cryptography.X509Certificates;
using Warehouse.Presentation;
namespace Warehouse.Server
{
	/// <summary>
	/// Makes a server plugin <see cref="T:Warehouse.Server.ServerBase" /> available in Warehouse SE
	/// </summary>
	[Mono.Addins.TypeExtensionPoint("/Warehouse/Business/Server")]
	public abstract class ServerBase : ILicenseConsumer
	{
		public abstract void Configure(ServerParametersCollection pars);

		public abstract void Start();

		public abstract void Stop();

        public abstract string LicenseType { get; }
		public virtual string TypeName
		{
			get { return null; }
		}

		public virtual string DisplayTypeName
		{
			get { return null; }
		}

		public virtual bool UsesPort
		{
			get { return false; }
		}

		public virtual int? DefaultPort
		{
			get { return null; }
		}

		public virtual string PortLabel
		{
			get { return null; }
		}

		public virtual bool UsesBasePath
		{
			get { return false; }
		}

		public virtual string DefaultBasePath
		{
			get { return null; }
		}

		public virtual string BasePathLabel
		{
			get { return null; }
		}

		public virtual bool UsesAuthentication
		{
			get { return false; }
		}

		public virtual bool UsesHttps
		{
			get { return false; }
		}

		public virtual bool UsesDescription
		{
			get { return false; }
		}

		public virtual string Description
		{
			get { return null; }
		}

		public virtual bool UsesInputFolder
		{
			get { return false; }
		}

		public virtual string InputFolderLabel
		{
			get { return null; }
		}

		public virtual bool UsesOutputFolder
		{
			get { return false; }
		}

		public virtual string OutputFolderLabel
		{
			get { return null; }
		}

		public virtual bool UsesFilePattern
		{
			get { return false; }
		}

		public virtual string DefaultFilePattern
		{
			get { return null; }
		}

		public virtual string FilePatternLabel
		{
			get { return null; }
		}

		public virtual bool UsesErrorFolder
		{
			get { return false; }
		}

		public virtual string ErrorFolderLabel
		{
			get { return null; }
		}

		public virtual bool UsesFtpHost
		{
			get { return false; }
		}

		public virtual string FtpHostLabel
		{
			get { return null; }
		}

		public virtual bool MaskFtpHost
		{
			get { return false; }
		}

		public virtual bool UsesFtpPort
		{
			get { return false; }
		}

		/// <summary>
		/// Unlike the other defaults, this returns 21, the standard FTP control port, so FTP
		/// plugins get a port without overriding it.
		/// </summary>
		public virtual int? DefaultFtpPort
		{
			get { return 21; }
		}

		public virtual bool MaskFtpPort
		{
			get { return false; }
		}

		public virtual bool UsesFtpCredentials
		{
			get { return false; }
		}

		public virtual string FtpUsernameLabel
		{
			get { return null; }
		}

		public virtual string FtpPasswordLabel
		{
			get { return null; }
		}

		public virtual bool UsesFtpPath
		{
			get { return false; }
		}

		public virtual string FtpPathLabel
		{
			get { return null; }
		}

		public virtual bool MaskFtpPath
		{
			get { return false; }
		}

		public virtual bool UsesBureauLicenseNumber
		{
			get { return false; }
		}

		public virtual string BureauLicenseNumberLabel
		{
			get { return null; }
		}

		public virtual bool UsesAdminPassword
		{
			get { return false; }
		}

		public virtual bool UsesLogicalAddress
		{
			get { return false; }
		}

		public virtual string LogicalAddressLabel
		{
			get { return null; }
		}

		public virtual string DefaultLogicalAddress
		{
			get { return null; }
		}
			
		/// <summary>
		/// Set by subclasses. ServerDomain.Start keeps an instance only when this is true after
		/// Start returns.
		/// </summary>
		public bool IsRunning { get; protected set; }

		/// <summary>
		/// ServerDomain.Start reads this when IsRunning is false. It routes text starting with
		/// ACCESS_DENIED: or ACCESS_DENIED_HTTPS: to its handlers and logs any other text.
		/// </summary>
		public string LastError { get; protected set; }

        /// <summary>
        /// ServerDomain.Start calls this before reading Status and calling Start, so Status must
        /// reflect the license by the time it returns.
        /// </summary>
        public abstract void Reinit();
		// Propojeni s licencovanim

        public string Name 
		{ 
            get
            {
                // Falls back in order to DisplayTypeName, then TypeName, then the runtime class
                // name, so a plugin that overrides neither still has a name.
                return DisplayTypeName ?? TypeName ?? GetType().Name;
            }
		}

		protected License license;

        public virtual LicenseConsumerStatus Status
        {
			get
			{
				// Only presence is checked: any non-null license makes the status Valid, whatever
				// it contains.
				return license != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;
			}
        }
    }
}
