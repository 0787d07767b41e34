/*
 * Names the server's configuration settings, from listening port and folders to FTP, credentials,
 * HTTPS and addressing.
 */
namespace Warehouse.Server
{
    /// <summary>
    /// Members take implicit values from zero in declared order, so inserting or reordering members
    /// shifts later numbers.
    /// </summary>
    public enum ServerParameters
    {
        Port,
        BasePath,
        Username,
        Password,
        InputFolder,
        OutputFolder,
        FilePattern,
        ErrorFolder,
        FtpHost,
        FtpPort,
        FtpUsername,
        FtpPassword,
        FtpPath,
        BureauLicenseNumber,
        AdminPassword,
        UseHttps,
        CertificateThumbprint,
        LogicalAddress
    }
}
