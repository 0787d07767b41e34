/*
 * Stores and validates the settings of one server endpoint per record, as an XML entity in the
 * "output" database category that is flagged as workstation specific. The static GetAll, GetById,
 * GetByName and Delete helpers all go through one shared _instance to reach the base class, which
 * reads entities through a static cache guarded by a lock. TypeName resolves lazily to a
 * ServerInfo that says which settings the chosen server type uses. Validate checks only those
 * settings and reports the first failure through a callback. CreateInstance builds the live
 * ServerBase and passes it every setting in a ServerParametersCollection.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;

namespace Warehouse.Server
{
  public class ServerEntity : XmlEntityBase<ServerEntity>, IStrongEntity
  {
    /// <summary>
    /// Validate casts these values to int and passes them as the code in ValidationErrorArgs, so
    /// each code comes from declaration order; for example PortInvalid is 2. Inserting or
    /// reordering members changes the codes that callers receive.
    /// </summary>
    public enum ValidationCodes
    {
      NameEmpty,
      NameInUse,
      PortInvalid,
      PortInUse,
      UsernameEmpty,
      PasswordEmpty,
      InputFolderEmpty,
      OutputFolderEmpty,
      ErrorFolderEmpty,
      FtpHostEmpty,
      FtpPortInvalid,
      FtpUsernameEmpty,
      FtpPasswordEmpty,
      BureauLicenseNumberEmpty,
      CertificateNotSelected,
      LogicalAddressEmpty,
      LogicalAddressInUse,
    }

    /// <summary>
    /// This static state is shared by every ServerEntity and reaches the base class through the
    /// overridden LastDatabaseWorkstationId, EntityCache and WriteLock members below.
    /// </summary>
    private static long? _lastDbWorkstationId;
    private static ServerEntity[] _entityCache;
    private static DateTime? _nextCacheRefresh;
    /// <summary>
    /// An otherwise empty entity that serves only as a handle, so the static lookup and delete
    /// methods can call the base class's instance methods.
    /// </summary>
    private static readonly ServerEntity _instance = new ServerEntity();
    /// <summary>
    /// There are two separate locks: _cacheLock keeps the cache array and its refresh time
    /// consistent with each other, and _writeLock is handed to the base class through WriteLock.
    /// </summary>
    private static readonly object _cacheLock = new object();
    private static readonly object _writeLock = new object();

    private bool _enabled;
    private string _name = string.Empty;
    private string _typeName;
    private string _displayTypeName;
    /// <summary>
    /// A new entity starts with port 5000, base path "/", pattern "*.xml" and FTP port 21. Most
    /// strings start empty rather than null, but _typeName and _displayTypeName start as null.
    /// </summary>
    private int _port = 5000;
    private string _basePath = "/";
    private string _username = string.Empty;
    private string _password = string.Empty;
    private string _inputFolder = string.Empty;
    private string _outputFolder = string.Empty;
    private string _filePattern = "*.xml";
    private string _errorFolder = string.Empty;
    private string _ftpHost = string.Empty;
    private int _ftpPort = 21;
    private string _ftpUsername = string.Empty;
    private string _ftpPassword = string.Empty;
    private string _ftpPath = string.Empty;
    private string _bureauLicenseNumber = string.Empty;
    private string _adminPassword = string.Empty;
    private bool _useHttps;
    private string _certificateThumbprint = string.Empty;
    private string _certificateFriendlyName = string.Empty;
    private string _logicalAddress = string.Empty;
    /// <summary>
    /// Holds the result of the ServerInfo lookup and is cleared whenever TypeName changes.
    /// </summary>
    private ServerInfo _serverInfoDerived;

    protected override string DatabaseCategory => "output";

    protected override bool WorkstationSpecific => true;

    protected override long? LastDatabaseWorkstationId
    {
      get => _lastDbWorkstationId;
      set => _lastDbWorkstationId = value;
    }

    protected override ServerEntity[] EntityCache
    {
      get
      {
        // The array and its refresh time are read under the same lock as the setter, so a
        // concurrent write cannot pair a new array with an old refresh time.
        lock (_cacheLock)
          return GetEntityCache(_entityCache, _nextCacheRefresh);
      }
      set
      {
        lock (_cacheLock)
        {
          _entityCache = value;
          // Every assignment restarts the refresh time from the argument passed to
          // GetNextCacheRefresh.
          _nextCacheRefresh = GetNextCacheRefresh(100000);
        }
      }
    }

    protected override object WriteLock => _writeLock;

    #region Properties
    public bool Enabled
    {
      get => _enabled;
      set
      {
        // Each setter returns early when the new value equals the old one, so OnPropertyChanged
        // fires only on a real change. Strings are compared by value with ==.
        if (_enabled == value)
          return;

        _enabled = value;
        OnPropertyChanged("Enabled");
      }
    }

    public string Name
    {
      get => _name;
      set
      {
        if (_name == value)
          return;

        _name = value;
        OnPropertyChanged("Name");
      }
    }

    public string TypeName
    {
      get => _typeName;
      set
      {
        if (_typeName == value)
          return;

        _typeName = value;
        // Clearing the cached ServerInfo makes the next read of ServerInfo look up the new type.
        _serverInfoDerived = null;

        // The event name raised here is "Type", not "TypeName", so listeners must match that
        // string; DisplayTypeName likewise raises "DisplayType".
        OnPropertyChanged("Type");
      }
    }

    public string DisplayTypeName
    {
      get => _displayTypeName;
      set
      {
        if (_displayTypeName == value)
          return;

        _displayTypeName = value;
        OnPropertyChanged("DisplayType");
      }
    }

    public int Port
    {
      get => _port;
      set
      {
        if (_port == value)
          return;

        _port = value;
        OnPropertyChanged("Port");
      }
    }

    public string BasePath
    {
      get => _basePath;
      set
      {
        if (_basePath == value)
          return;

        _basePath = value;
        OnPropertyChanged("BasePath");
      }
    }

    public string Username
    {
      get => _username;
      set
      {
        if (_username == value)
          return;

        _username = value;
        OnPropertyChanged("Username");
      }
    }

    public string Password
    {
      get => _password;
      set
      {
        if (_password == value)
          return;

        _password = value;
        OnPropertyChanged("Password");
      }
    }

    public string InputFolder
    {
      get => _inputFolder;
      set
      {
        if (_inputFolder == value)
          return;

        _inputFolder = value;
        OnPropertyChanged("InputFolder");
      }
    }

    public string OutputFolder
    {
      get => _outputFolder;
      set
      {
        if (_outputFolder == value)
          return;

        _outputFolder = value;
        OnPropertyChanged("OutputFolder");
      }
    }

    public string FilePattern
    {
      get => _filePattern;
      set
      {
        if (_filePattern == value)
          return;

        _filePattern = value;
        OnPropertyChanged("FilePattern");
      }
    }

    public string ErrorFolder
    {
      get => _errorFolder;
      set
      {
        if (_errorFolder == value)
          return;

        _errorFolder = value;
        OnPropertyChanged("ErrorFolder");
      }
    }

    public string FtpHost
    {
      get => _ftpHost;
      set
      {
        if (_ftpHost == value)
          return;

        _ftpHost = value;
        OnPropertyChanged("FtpHost");
      }
    }

    public int FtpPort
    {
      get => _ftpPort;
      set
      {
        if (_ftpPort == value)
          return;

        _ftpPort = value;
        OnPropertyChanged("FtpPort");
      }
    }

    public string FtpUsername
    {
      get => _ftpUsername;
      set
      {
        if (_ftpUsername == value)
          return;

        _ftpUsername = value;
        OnPropertyChanged("FtpUsername");
      }
    }

    public string FtpPassword
    {
      get => _ftpPassword;
      set
      {
        if (_ftpPassword == value)
          return;

        _ftpPassword = value;
        OnPropertyChanged("FtpPassword");
      }
    }

    public string FtpPath
    {
      get => _ftpPath;
      set
      {
        if (_ftpPath == value)
          return;

        _ftpPath = value;
        OnPropertyChanged("FtpPath");
      }
    }

    public string BureauLicenseNumber
    {
      get => _bureauLicenseNumber;
      set
      {
        if (_bureauLicenseNumber == value)
          return;

        _bureauLicenseNumber = value;
        OnPropertyChanged("BureauLicenseNumber");
      }
    }

    public string AdminPassword
    {
      get => _adminPassword;
      set
      {
        if (_adminPassword == value)
          return;

        _adminPassword = value;
        OnPropertyChanged("AdminPassword");
      }
    }

    public bool UseHttps
    {
      get => _useHttps;
      set
      {
        if (_useHttps == value)
          return;

        _useHttps = value;
        OnPropertyChanged("UseHttps");
      }
    }

    public string CertificateThumbprint
    {
      get => _certificateThumbprint;
      set
      {
        if (_certificateThumbprint == value)
          return;

        _certificateThumbprint = value;
        OnPropertyChanged("CertificateThumbprint");
      }
    }

    public string CertificateFriendlyName
    {
      get => _certificateFriendlyName;
      set
      {
        if (_certificateFriendlyName == value)
          return;

        _certificateFriendlyName = value;
        OnPropertyChanged("CertificateFriendlyName");
      }
    }

    public string LogicalAddress
    {
      get => _logicalAddress;
      set
      {
        if (_logicalAddress == value)
          return;

        _logicalAddress = value;
        OnPropertyChanged("LogicalAddress");
      }
    }
    #endregion

    /// <summary>
    /// This value is derived from TypeName and excluded from XML and JSON serialization, so only
    /// the type name is stored.
    /// </summary>
    [XmlIgnore, JsonIgnore]
    public ServerInfo ServerInfo
    {
      get
      {
        // The lookup runs only while nothing is cached and a type name is set, so an empty
        // TypeName always yields null. A type missing from ServerDomain.AllServers leaves null in
        // the cache, so every later read searches again.
        if (_serverInfoDerived == null && !String.IsNullOrEmpty(_typeName))
          _serverInfoDerived = ServerDomain.AllServers.FirstOrDefault(x => x.TypeName == _typeName);

        return _serverInfoDerived;
      }
    }

    /// <summary>
    /// Creates an instance of the server with properties configured from this entity.
    /// </summary>
    /// <returns>The configured instance, or null in case the server type is invalid or the server class cannot be created.</returns>
    public ServerBase CreateInstance()
    {
      var si = ServerInfo;
      // When there is no matching ServerInfo, or it has no Type, the method returns null before
      // any reflection happens.
      if (si?.Type == null)
        return null;

      // Activator.CreateInstance needs a public parameterless constructor. A type whose instance
      // is not a ServerBase also yields null.
      if (!(Activator.CreateInstance(si.Type) is ServerBase server))
        return null;

      // Values are boxed with their field types, so Port and FtpPort arrive as int and UseHttps as
      // bool; ServerParametersCollection.Get returns its default when asked for any other type.
      // Enabled, Name, both type names and CertificateFriendlyName are not passed.
      server.Configure(new ServerParametersCollection
      {
        { ServerParameters.Port, _port },
        { ServerParameters.BasePath, _basePath },
        { ServerParameters.Username, _username },
        { ServerParameters.Password, _password },
        { ServerParameters.InputFolder, _inputFolder },
        { ServerParameters.OutputFolder, _outputFolder },
        { ServerParameters.FilePattern, _filePattern },
        { ServerParameters.ErrorFolder, _errorFolder },
        { ServerParameters.FtpHost, _ftpHost },
        { ServerParameters.FtpPort, _ftpPort },
        { ServerParameters.FtpUsername, _ftpUsername },
        { ServerParameters.FtpPassword, _ftpPassword },
        { ServerParameters.FtpPath, _ftpPath },
        { ServerParameters.BureauLicenseNumber, _bureauLicenseNumber },
        { ServerParameters.AdminPassword, _adminPassword },
        { ServerParameters.UseHttps, _useHttps },
        { ServerParameters.CertificateThumbprint, _certificateThumbprint },
        { ServerParameters.LogicalAddress, _logicalAddress }
      });

      return server;
    }

    public static DeletePermission RequestDelete(long serverId)
    {
      // Negative ids are always rejected; an existing server may be deleted, with notification,
      // whether it is enabled or not.
      if (serverId < 0)
        return DeletePermission.Rejected;

      // A non-negative id is allowed only when GetById finds an entity with that id.
      var serverEntity = GetById(serverId);
      if (serverEntity != null)
        return DeletePermission.AllowWithNotify;

      return DeletePermission.Rejected;
    }

    public void Delete()
    {
      // Deletes by this entity's id through the static overload, so both paths end in the same
      // DeleteEntity call.
      Delete(id);
    }

    public static void Delete(long serverId)
    {
      _instance.DeleteEntity(serverId);
    }

    public static IEnumerable<ServerEntity> GetAll()
    {
      // Passes false to GetAllEntities, where GetById and GetByName pass true. Validate uses this
      // list for its port and logical-address clash checks.
      return _instance.GetAllEntities(false);
    }

    public static ServerEntity GetById(long id)
    {
      return _instance.GetAllEntities(true).FirstOrDefault(se => se.id == id);
    }

    public static ServerEntity GetByName(string name)
    {
      // Name matching is exact and case-sensitive, and when names are duplicated the first entity
      // in the list wins.
      return _instance.GetAllEntities(true).FirstOrDefault(se => se._name == name);
    }

    public bool Validate(ValidateCallback callback, StateHolder state)
    {
      // The callback is required because every failure is reported through it before false is
      // returned.
      if (callback == null)
        throw new ArgumentNullException("callback");

      // Checks run in a fixed order and stop at the first failure, so each call reports at most
      // one error.
      if (string.IsNullOrWhiteSpace(_name))
      {
        callback(new ValidationErrorArgs(Translator.GetString("NameIsEmpty"), ErrorSeverity.Warning, (int)ValidationCodes.NameEmpty, state));
        return false;
      }

      ServerEntity entity = GetByName(_name);
      // A name clash with a different id is reported at Stop severity, but validation continues
      // when the callback returns true. Every later check ignores the callback's result and
      // returns false.
      if (entity != null && entity.Id != Id && !callback(new ValidationErrorArgs(Translator.GetString("ServerNameIsUsed"), ErrorSeverity.Stop, (int)ValidationCodes.NameInUse, state, entity)))
        return false;

      var serverInfo = ServerInfo;
      // Returning true at this point means an empty or unknown type passes with only the name
      // checks applied.
      if (serverInfo == null) // A type that does not exist is selected
        return true;

      if (serverInfo.UsesPort)
      {
        // Valid ports are 1 to 65535, so 0 and 70000 fail while 65535 passes.
        if (_port <= 0 || _port > ushort.MaxValue)
        {
          callback(new ValidationErrorArgs(Translator.GetString("PortIsInvalid"), ErrorSeverity.Warning, (int)ValidationCodes.PortInvalid, state));
          return false;
        }

        // Only other enabled servers count, and server type is not compared. For example, two
        // entities on port 5000 clash when the other one is enabled, whatever this entity's own
        // Enabled value is.
        if (GetAll().FirstOrDefault(se => se._port == _port && se.Id != Id && se.Enabled) != null)
        {
          callback(new ValidationErrorArgs(Translator.GetString("ServerPortIsUsed"), ErrorSeverity.Warning, (int)ValidationCodes.PortInUse, state));
          return false;
        }
      }

      // Only the username is required here; Password is not checked anywhere in this method.
      if (serverInfo.UsesAuthentication && String.IsNullOrWhiteSpace(_username))
      {
        callback(new ValidationErrorArgs(Translator.GetString("UsernameIsEmpty"), ErrorSeverity.Warning, (int)ValidationCodes.UsernameEmpty, state));
        return false;
      }

      if (serverInfo.UsesInputFolder && String.IsNullOrWhiteSpace(_inputFolder))
      {
        callback(new ValidationErrorArgs(Translator.GetString("InputFolderIsEmpty"), ErrorSeverity.Warning, (int)ValidationCodes.InputFolderEmpty, state));
        return false;
      }

      if (serverInfo.UsesOutputFolder && String.IsNullOrWhiteSpace(_outputFolder))
      {
        callback(new ValidationErrorArgs(Translator.GetString("OutputFolderIsEmpty"), ErrorSeverity.Warning, (int)ValidationCodes.OutputFolderEmpty, state));
        return false;
      }

      if (serverInfo.UsesErrorFolder && String.IsNullOrWhiteSpace(_errorFolder))
      {
        callback(new ValidationErrorArgs(Translator.GetString("ErrorFolderIsEmpty"), ErrorSeverity.Warning, (int)ValidationCodes.ErrorFolderEmpty, state));
        return false;
      }

      if (serverInfo.UsesFtpHost && String.IsNullOrWhiteSpace(_ftpHost))
      {
        callback(new ValidationErrorArgs(Translator.GetString("FtpHostIsEmpty"), ErrorSeverity.Warning, (int)ValidationCodes.FtpHostEmpty, state));
        return false;
      }

      if (serverInfo.UsesFtpPort)
      {
        // This check runs whenever the type uses an FTP port, independent of the FTP host check,
        // and uses the same 1 to 65535 range as Port.
        if (_ftpPort <= 0 || _ftpPort > ushort.MaxValue)
        {
          callback(new ValidationErrorArgs(Translator.GetString("FtpPortIsInvalid"), ErrorSeverity.Warning, (int)ValidationCodes.FtpPortInvalid, state));
          return false;
        }
      }

      if (serverInfo.UsesFtpCredentials)
      {
        if (String.IsNullOrWhiteSpace(_ftpUsername))
        {
          callback(new ValidationErrorArgs(Translator.GetString("FtpUsernameIsEmpty"), ErrorSeverity.Warning, (int)ValidationCodes.FtpUsernameEmpty, state));
          return false;
        }

        if (String.IsNullOrWhiteSpace(_ftpPassword))
        {
          callback(new ValidationErrorArgs(Translator.GetString("FtpPasswordIsEmpty"), ErrorSeverity.Warning, (int)ValidationCodes.FtpPasswordEmpty, state));
          return false;
        }
      }

      if (serverInfo.UsesBureauLicenseNumber && String.IsNullOrWhiteSpace(_bureauLicenseNumber))
      {
        // This message is a fixed literal and is not passed through Translator.GetString, unlike
        // every other message in this method.
        callback(new ValidationErrorArgs("Ο αριθμός άδειας (ΑΑΔΕ) είναι υποχρεωτικός.", ErrorSeverity.Warning, (int)ValidationCodes.BureauLicenseNumberEmpty, state));
        return false;
      }

      // A certificate thumbprint is required only when the type supports HTTPS and UseHttps is on;
      // CertificateFriendlyName is not checked.
      if (serverInfo.UsesHttps && _useHttps && String.IsNullOrWhiteSpace(_certificateThumbprint))
      {
        callback(new ValidationErrorArgs(Translator.GetString("CertificateMustBeSelected"), ErrorSeverity.Warning, (int)ValidationCodes.CertificateNotSelected, state));
        return false;
      }

      if (serverInfo.UsesLogicalAddress)
      {
        if (String.IsNullOrWhiteSpace(_logicalAddress))
        {
          callback(new ValidationErrorArgs(Translator.GetString("LogicalAddressIsEmpty"), ErrorSeverity.Warning, (int)ValidationCodes.LogicalAddressEmpty, state));
          return false;
        }

        // A clash needs the same type name, an address that is equal ignoring case, a different id
        // and an enabled owner. For example, "Shop-1" and "shop-1" clash between two enabled
        // servers of the same type, but not between servers of different types.
        if (GetAll().FirstOrDefault(se => se._typeName == _typeName && string.Equals(se._logicalAddress, _logicalAddress, StringComparison.OrdinalIgnoreCase) && se.Id != Id && se.Enabled) != null)
        {
          callback(new ValidationErrorArgs(Translator.GetString("ServerLogicalAddressIsUsed"), ErrorSeverity.Warning, (int)ValidationCodes.LogicalAddressInUse, state));
          return false;
        }
      }

      // Reaching this line means every check that applies to this server type has passed.
      return true;
    }
  }
}
