/*
 * Mutable holder for status reported by a fiscal device: sequence number, firmware version, raw
 * response code, derived error state, status flags and serial number, each read and written
 * through a get/set method pair. Setting the response code also updates the error state, so the
 * two normally change together.
 */
using System;

internal sealed class DeviceStatus
{
    private int sequenceNumber;
    private Version firmwareVersion;
    private int responseCode;
    private FiscalResponseCode errorState;
    private int statusFlags;
    private string serialNumber;

    public DeviceStatus()
    {
    }

    public int GetSequenceNumber()
    {
        return this.sequenceNumber;
    }

    public void SetSequenceNumber(int value)
    {
        this.sequenceNumber = value;
    }

    public Version GetFirmwareVersion()
    {
        return this.firmwareVersion;
    }

    public void SetFirmwareVersion(Version value)
    {
        this.firmwareVersion = value;
    }

    public int GetResponseCode()
    {
        return this.responseCode;
    }

    /// <summary>
    /// Keeps the raw integer and mirrors it into errorState as a FiscalResponseCode. If that
    /// conversion throws, UnknownResponseCode is stored instead while responseCode keeps the raw
    /// value.
    /// </summary>
    public void SetResponseCode(int value)
    {
        this.responseCode = value;
        try
        {
            this.SetErrorState((FiscalResponseCode)value);
        }
        catch (Exception)
        {
            this.SetErrorState(FiscalResponseCode.UnknownResponseCode);
        }
    }

    public FiscalResponseCode GetErrorState()
    {
        return this.errorState;
    }

    /// <summary>
    /// Calling this directly changes errorState alone, after which it may no longer match
    /// responseCode.
    /// </summary>
    public void SetErrorState(FiscalResponseCode value)
    {
        this.errorState = value;
    }

    public int GetStatusFlags()
    {
        return this.statusFlags;
    }

    public void SetStatusFlags(int value)
    {
        this.statusFlags = value;
    }

    public string GetSerialNumber()
    {
        return this.serialNumber;
    }

    public void SetSerialNumber(string value)
    {
        this.serialNumber = value;
    }
}
