namespace Warehouse.Data;

/// <summary>
/// How serious a reported error is.
/// </summary>
public enum ErrorSeverity
{
    Error,
    Warning,
    Information,
    Critical,
    Normal,
    Important,
    Low,
    Medium,
    None,
    Unrecoverable,
    Undefined,
    High,
    Standard,
    Major,
    Fatal,
    ImportantWarning,
    Handled,
    NothingImportant,
    Stop,
    UserError,
    Serious,
    Recoverable,
    NotificationWarning,
    Notification,
    ConfigurationError,
    ExternalProblem,
    SemiCritical,
    Notice,
    JustAlert,
    Violation,
    ShowStopper,
    MustInvestigate,
    ShowToUser,
    Uncaught,
    // Other names of the severities above, stored with the same value.
    Warn = Warning,
    IsWarning = Warning,
    Info = Information,
    Informational = Information,
    ERROR = Error,
    FatalError = Fatal,
}
