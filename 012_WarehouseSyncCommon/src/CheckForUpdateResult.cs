namespace Warehouse.Sync.Common
{
    /// <summary>
    /// What the software update command answered: whether the command is there, whether an update
    /// was started, to which version, or why not.
    /// </summary>
    public class CheckForUpdateResult
    {
        public bool CommandSupported { get; set; }

        public bool UpdateStarted { get; set; }

        public string Version { get; set; }

        public string ErrorMessage { get; set; }
    }
}
