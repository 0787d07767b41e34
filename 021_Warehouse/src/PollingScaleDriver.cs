/*
 * Base for electronic-scale drivers that read weight frames on a background thread. Connect starts
 * the reader thread once. The thread wakes every 300 ms, or sooner when OnDataReceived signals,
 * then collects bytes between start and end markers supplied by overridable hooks, parses them
 * with the weight pattern, and stores the weight with a timestamp. GetWeight polls that shared
 * state and accepts only a reading less than one second old. After any exception the thread pauses
 * one second and reconnects the connector before reading again. Disconnect aborts the thread.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware.Drivers;

abstract class PollingScaleDriver<S> : ElectronicScaleBase<S> where S : DeviceConnector, new ()
{
    private Thread readerThread;
    /// <summary>
    /// Written by the reader thread and read by GetWeight; the two share these fields without
    /// locking.
    /// </summary>
    private double readWeight;

    /// <summary>
    /// Signalled by OnDataReceived so the reader wakes before its 300 ms timeout.
    /// </summary>
    private readonly AutoResetEvent readRequestEvent = new AutoResetEvent(false);
    /// <summary>
    /// MinValue means nothing has been read yet, so GetWeight's freshness test fails until the
    /// first successful parse.
    /// </summary>
    private DateTime lastReadWeight = DateTime.MinValue;
    /// <summary>
    /// True only while GetWeight is waiting. During that time ProceedReading records the raw
    /// traffic and writes it to the error log as a warning.
    /// </summary>
    private bool needToLogData;
    private HashSet<DeviceCommands> supportedCommands;

    /// <summary>
    /// Last failure from the reader loop; while it is non-null, the next pass disconnects and
    /// reconnects first.
    /// </summary>
    private Exception exceptionOccurred;

    protected PollingScaleDriver()
    {
    }

    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            if (supportedCommands == null)
            {
                supportedCommands = new HashSet<DeviceCommands>()
                {
                    (DeviceCommands)98
                };
            }
            return supportedCommands;
        }
    }

    protected virtual byte GetFrameStartByte()
    {
        return 0x02;
    }

    /// <summary>
    /// -1 never equals a frame's byte count, so frames have no length limit unless a subclass
    /// overrides this.
    /// </summary>
    protected virtual int GetMaxFrameLength()
    {
        return -1;
    }

    /// <summary>
    /// With null, no byte ever compares equal, so a frame ends only on the length limit, a timeout,
    /// or ten consecutive I/O or access errors.
    /// </summary>
    protected virtual byte? GetFrameEndByte()
    {
        return null;
    }

    /// <summary>
    /// Subclasses must return a pattern whose first group captures the number. A null pattern makes
    /// Regex.Match throw ArgumentNullException, which the reader loop stores as a failure.
    /// </summary>
    protected virtual string GetWeightPattern()
    {
        return null;
    }

    /// <summary>
    /// Starts the reader only once; later calls return while the thread reference exists.
    /// </summary>
    public override void Connect(ConnectParametersCollection args)
    {
        if (this.readerThread != null)
        {
            return;
        }

        this.readerThread = new Thread(ReaderThread)  { Name = StringDecoder.GetString(442630614) };
        this.readerThread.Start();
    }

    protected void OnDataReceived(object sender, EventArgs e)
    {
        this.readRequestEvent.Set();
    }

    public override void Disconnect()
    {
        base.Disconnect();

        // The field is copied once, so the null check and Abort act on the same thread object.
        var localRef = this.readerThread;
        if (localRef == null)
        {
            return;
        }
        localRef.Abort();
        this.readerThread = null;
    }

    public override void GetWeight(out double weight)
    {
        this.needToLogData = true;

        try
        {
            // Checks up to 100 times, 100 ms apart, for a reading taken within the last second. If
            // none appears within about 10 seconds, the weight is 0. A frame parsed 0.4 s earlier
            // is returned on the first check.
            for (int i = 0; i < 100; i++)
            {
                if (this.lastReadWeight.AddSeconds(1) > DateTime.Now)
                {
                    weight = this.readWeight;
                    return;
                }
                Thread.Sleep(100);
            }
            weight = 0;
        }
        finally
        {
            this.needToLogData = false;
        }
    }

    /// <summary>
    /// Loops until aborted. Exceptions are stored instead of rethrown, so a failure never ends the
    /// thread.
    /// </summary>
    private void ReaderThread()
    {
        while (true)
        {
            try
            {
                if (this.exceptionOccurred != null)
                {
                    Thread.Sleep(1000);
                    // Errors from Disconnect are ignored so the reconnect is still attempted. If
                    // Connect throws, the outer catch stores that exception and the reconnect is
                    // tried again a second later.
                    try
                    {
                        if (this.Connector.IsConnected)
                        {
                            this.Connector.Disconnect();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    this.Connector.Connect();
                }

                // The wait result is ignored, so reading starts after a signal and after the 300
                // ms timeout alike.
                this.readRequestEvent.WaitOne(300, false);
                this.ProceedReading();
                // Only a pass that completes without throwing clears the stored failure.
                this.exceptionOccurred = null;
            }
            catch (Exception exc)
            {
                this.exceptionOccurred = exc;
            }
        }
    }

    /// <summary>
    /// Builds one frame. A start byte discards the bytes collected so far. An end byte or the
    /// maximum length ends the frame. A timeout stops reading. I/O and access errors pause 500 ms
    /// and count toward ten attempts.
    /// </summary>
    private void ProceedReading()
    {
        if (this.needToLogData)
        {
            this.Connector.StartDataLogging();
        }
        List<byte> receivedInfo = new List<byte>();
        for (int i = 0; i < 10; i++)
        {
            try
            {
                byte readByte = this.Connector.ReceiveByte();

                // Any byte received resets the counter, so only ten consecutive errors end the
                // loop.
                i = 0;

                if (readByte == GetFrameStartByte())
                {
                    receivedInfo.Clear();
                    continue;
                }

                if (readByte == GetFrameEndByte())
                {
                    break;
                }

                receivedInfo.Add(readByte);

                if (receivedInfo.Count == GetMaxFrameLength())
                {
                    break;
                }
            }
            catch (TimeoutException)
            {
                break;
            }
            catch (System.IO.IOException)
            {
                Thread.Sleep(500);
            }
            catch (UnauthorizedAccessException)
            {
                Thread.Sleep(500);
            }
        }
        if (this.needToLogData)
        {
            ErrorHandling.LogError(StringDecoder.GetString(442630653) + this.Connector.FinishDataLogging(), ErrorSeverity.Warning);
        }
        // An empty frame leaves the previous weight and timestamp unchanged.
        if (receivedInfo.Count == 0)
        {
            return;
        }
        double newReadWeight;
        // Only a successful parse refreshes the timestamp, so a run of unparsable frames lets the
        // last reading go stale after one second.
        if (TryParseWeight(receivedInfo.ToArray(), out newReadWeight))
        {
            this.readWeight = newReadWeight;
            this.lastReadWeight = DateTime.Now;
        }
    }

    protected virtual bool TryParseWeight(byte[] receivedBytes, out double weight)
    {
        // The bytes are decoded as ASCII before matching, so non-ASCII bytes cannot match their
        // original values.
        var match = Regex.Match(System.Text.Encoding.ASCII.GetString(receivedBytes), this.GetWeightPattern(), RegexOptions.Compiled);
        if (!match.Success)
        {
            weight = 0;
            return false;
        }
        // Group 1 is parsed with NumberStyles.Any and the invariant culture. For example, a
        // capture of " 1.250" yields 1.25, and a capture that is not a number returns false with
        // weight 0.
        return Double.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out weight);
    }
}
