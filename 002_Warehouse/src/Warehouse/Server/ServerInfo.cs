/*
 * Takes a one-time snapshot of a ServerBase instance's descriptive properties: its runtime type,
 * its type names, which settings it uses, their labels, defaults and mask flags, and its license
 * type. ServerEntity finds an entry by matching its TypeName, creates new servers from Type, and
 * validates only the settings whose Uses flags are true. The getters return only the copied
 * fields, so later changes on the instance are not visible through them. Only GetLicenseStatus
 * reaches back to the held instance.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Licensing;

namespace Warehouse.Server
{
  public class ServerInfo
  {
    /// <summary>
    /// The source instance is kept so that GetLicenseStatus can query it later.
    /// </summary>
    ServerBase _instance;
    Type _type;
    string _typeName;
    string _displayTypeName;
    bool _usesPort;
    int? _defaultPort;
    string _portLabel;
    bool _usesBasePath;
    string _defaultBasePath;
    string _basePathLabel;
    bool _usesAuthentication;
    bool _usesHttps;
    bool _usesDescription;
    string _description;
    bool _usesInputFolder;
    string _inputFolderLabel;
    bool _usesOutputFolder;
    string _outputFolderLabel;
    bool _usesFilePattern;
    string _defaultFilePattern;
    string _filePatternLabel;
    bool _usesErrorFolder;
    string _errorFolderLabel;
    bool _usesFtpHost;
    string _ftpHostLabel;
    bool _maskFtpHost;
    bool _usesFtpPort;
    int? _defaultFtpPort;
    bool _maskFtpPort;
    bool _usesFtpCredentials;
    string _ftpUsernameLabel;
    string _ftpPasswordLabel;
    bool _usesFtpPath;
    string _ftpPathLabel;
    bool _maskFtpPath;
    bool _usesBureauLicenseNumber;
    string _bureauLicenseNumberLabel;
    bool _usesAdminPassword;
    bool _usesLogicalAddress;
    string _logicalAddressLabel;
    string _defaultLogicalAddress;
    string _licenseType;

    /// <summary>
    /// The instance must not be null, because GetType is called on it. Each property is read
    /// exactly once, here.
    /// </summary>
    public ServerInfo(ServerBase instance)
    {
      _instance = instance;
      // This is the runtime type rather than the declared one, so ServerEntity.CreateInstance
      // builds the same concrete class.
      _type = instance.GetType();
      _typeName = instance.TypeName;
      _displayTypeName = instance.DisplayTypeName;
      _usesPort = instance.UsesPort;
      _defaultPort = instance.DefaultPort;
      _portLabel = instance.PortLabel;
      _usesBasePath = instance.UsesBasePath;
      _defaultBasePath = instance.DefaultBasePath;
      _basePathLabel = instance.BasePathLabel;
      _usesAuthentication = instance.UsesAuthentication;
      _usesHttps = instance.UsesHttps;
      _usesDescription = instance.UsesDescription;
      _description = instance.Description;
      _usesInputFolder = instance.UsesInputFolder;
      _inputFolderLabel = instance.InputFolderLabel;
      _usesOutputFolder = instance.UsesOutputFolder;
      _outputFolderLabel = instance.OutputFolderLabel;
      _usesFilePattern = instance.UsesFilePattern;
      _defaultFilePattern = instance.DefaultFilePattern;
      _filePatternLabel = instance.FilePatternLabel;
      _usesErrorFolder = instance.UsesErrorFolder;
      _errorFolderLabel = instance.ErrorFolderLabel;
      _usesFtpHost = instance.UsesFtpHost;
      _ftpHostLabel = instance.FtpHostLabel;
      _maskFtpHost = instance.MaskFtpHost;
      _usesFtpPort = instance.UsesFtpPort;
      _defaultFtpPort = instance.DefaultFtpPort;
      _maskFtpPort = instance.MaskFtpPort;
      _usesFtpCredentials = instance.UsesFtpCredentials;
      _ftpUsernameLabel = instance.FtpUsernameLabel;
      _ftpPasswordLabel = instance.FtpPasswordLabel;
      _usesFtpPath = instance.UsesFtpPath;
      _ftpPathLabel = instance.FtpPathLabel;
      _maskFtpPath = instance.MaskFtpPath;
      _usesBureauLicenseNumber = instance.UsesBureauLicenseNumber;
      _bureauLicenseNumberLabel = instance.BureauLicenseNumberLabel;
      _usesAdminPassword = instance.UsesAdminPassword;
      _usesLogicalAddress = instance.UsesLogicalAddress;
      _logicalAddressLabel = instance.LogicalAddressLabel;
      _defaultLogicalAddress = instance.DefaultLogicalAddress;
      _licenseType = instance.LicenseType;
    }

    public Type Type => _type;

    public string TypeName => _typeName;

    public string DisplayTypeName => _displayTypeName;

    public bool UsesPort => _usesPort;

    /// <summary>
    /// DefaultPort and DefaultFtpPort are int?, exactly as read from the instance, so callers must
    /// handle null.
    /// </summary>
    public int? DefaultPort => _defaultPort;

    public string PortLabel => _portLabel;

    public bool UsesBasePath => _usesBasePath;

    public string DefaultBasePath => _defaultBasePath;

    public string BasePathLabel => _basePathLabel;

    public bool UsesAuthentication => _usesAuthentication;

    public bool UsesHttps => _usesHttps;

    public bool UsesDescription => _usesDescription;

    public string Description => _description;

    public bool UsesInputFolder => _usesInputFolder;

    public string InputFolderLabel => _inputFolderLabel;

    public bool UsesOutputFolder => _usesOutputFolder;

    public string OutputFolderLabel => _outputFolderLabel;

    public bool UsesFilePattern => _usesFilePattern;

    public string DefaultFilePattern => _defaultFilePattern;

    public string FilePatternLabel => _filePatternLabel;

    public bool UsesErrorFolder => _usesErrorFolder;

    public string ErrorFolderLabel => _errorFolderLabel;

    public bool UsesFtpHost => _usesFtpHost;

    public string FtpHostLabel => _ftpHostLabel;

    public bool MaskFtpHost => _maskFtpHost;

    public bool UsesFtpPort => _usesFtpPort;

    public int? DefaultFtpPort => _defaultFtpPort;

    public bool MaskFtpPort => _maskFtpPort;

    public bool UsesFtpCredentials => _usesFtpCredentials;

    public string FtpUsernameLabel => _ftpUsernameLabel;

    public string FtpPasswordLabel => _ftpPasswordLabel;

    public bool UsesFtpPath => _usesFtpPath;

    public string FtpPathLabel => _ftpPathLabel;

    public bool MaskFtpPath => _maskFtpPath;

    public bool UsesBureauLicenseNumber => _usesBureauLicenseNumber;

    public string BureauLicenseNumberLabel => _bureauLicenseNumberLabel;

    public bool UsesAdminPassword => _usesAdminPassword;

    public bool UsesLogicalAddress => _usesLogicalAddress;

    public string LogicalAddressLabel => _logicalAddressLabel;

    public string DefaultLogicalAddress => _defaultLogicalAddress;

    public string LicenseType => _licenseType;

    /// <summary>
    /// Unlike every other member, this one is live: each call calls Reinit on the held instance and
    /// then reads its current Status.
    /// </summary>
    public LicenseConsumerStatus GetLicenseStatus()
    {
      // Reinit runs first, so Status is read after reinitialisation rather than from the state the
      // instance was last left in.
      _instance.Reinit();
      return _instance.Status;
    }
  }
}
