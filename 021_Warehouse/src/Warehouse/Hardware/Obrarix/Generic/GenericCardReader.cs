/*
 * Watches a device connector for card reads on a background thread and raises the card-recognized
 * event with the decoded code. The constructor sets one-second read and write timeouts and makes
 * each connector data-received event signal an AutoResetEvent. Connect opens the connector if
 * needed and calls Initialize, turning port I/O and access errors into a no-port hardware error.
 * After that, EnableCardReading starts the listener loop. The loop waits on that event, reads the
 * waiting bytes through ReadCardCode, and keeps running until DisableCardReading aborts the
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Warehouse.Business.Devices;
using Warehouse.Hardware.Drivers;

// ReSharper disable once CheckNamespace

namespace Warehouse.Hardware.Obrarix.Generic
{
	public abstract class GenericCardReader<TCon> : CardReaderBase<TCon>
		where TCon : DeviceConnector, new()
	{
		private Thread thread;
		private Exception lastException;
		private readonly AutoResetEvent dataReceived = new AutoResetEvent(false);

		protected GenericCardReader()
		{
			this.Connector.ReadTimeout = 1000;
			this.Connector.WriteTimeout = 1000;

			this.Connector.DataReceived += this.OnConnectorDataReceived;
		}

		public override void Connect(ConnectParametersCollection parameters)
		{
			try
			{
				if (!this.Connector.IsConnected)
					this.Connector.Connect();

				this.Initialize();
			}
			catch (IOException ex)
			{
				throw new HardwareErrorException(new ErrorState(CardReaders.Exception_NoPortAvailable, HardwareErrorSeverity.Error), ex);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new HardwareErrorException(new ErrorState(CardReaders.Exception_NoPortAvailable, HardwareErrorSeverity.Error), ex);
			}
		}

		public override void Disconnect()
		{
			if (this.Connector != null && this.Connector.IsConnected)
				this.Connector.Disconnect();
		}

		public override void EnableCardReading()
		{
			// Returns without starting anything when the connector is closed or a listener already
			// runs, so repeated calls start at most one thread.
			if (this.Connector == null || !this.Connector.IsConnected || this.thread != null)
				return;

			this.thread = new Thread(this.ListenerThread);
			this.thread.Start();
		}

		public override void ReEnableCardReading()
		{
		}

		public override void DisableCardReading()
		{
			if (this.thread == null)
				return;

			this.thread.Abort();
			this.thread = null;
		}

		#region Connector event handlers

		private void OnConnectorDataReceived(object sender, EventArgs e)
		{
			this.dataReceived.Set();
		}

		#endregion

		#region Listener thread private members

		private void ListenerThread()
		{
			while (true)
			{
				try
				{
					// A failure on the previous pass leads to a one-second pause, a forced
					// disconnect and a reconnect. If the reconnect throws, the exception is stored
					// again, so the retry repeats every second.
					if (this.lastException != null)
					{
						Thread.Sleep(1000);

						try
						{
							if (this.Connector.IsConnected)
								this.Connector.Disconnect();
						}
						catch (Exception)
						{
						}

						this.Connector.Connect();
					}

					// The 300 ms timeout keeps bytes polled even if the event never fires.
					this.dataReceived.WaitOne(300, false);

					if (this.Connector.BytesToRead > 0)
					{
						try
						{
							string code = this.ReadCardCode();
							this.cardRecognized?.Invoke(this, new IdentificationReadArgs(code));
						}
						catch (CommandNotAcknowledgedException)
						{
						}
					}

					this.lastException = null;
				}
				catch (Exception ex)
				{
					this.lastException = ex;
				}
			}
		}

		private string ReadCardCode()
		{
			var bytes = new List<byte>();
			string code = string.Empty;

			// Resetting i on every byte means the loop ends only on a carriage return, a read
			// timeout or ten successive access-denied retries. For example, the bytes '\x02', '1',
			// '2', '3', '4', '\r' decode to "\x02" + "1234\r", which is trimmed to "1234".
			for (int i = 0; i < 10; i++)
			{
				try
				{
					byte b = this.Connector.ReceiveByte();
					i = 0;

					bytes.Add(b);
					// The whole buffer is decoded again after each byte, so a terminator that only
					// appears once its bytes are decoded together is still found.
					code = defaultEnc.GetString(bytes.ToArray());
					if (code.EndsWith("\r"))
						break;
				}
				catch (TimeoutException)
				{
					break;
				}
				catch (UnauthorizedAccessException)
				{
					Thread.Sleep(500);
				}
			}

			// This happens when the first read times out.
			if (bytes.Count == 0)
				throw new CommandNotAcknowledgedException(CardReaders.Exception_CommandNotAcknowledged);

			if (code.StartsWith("\x02"))
				code = code.Substring(1);

			if (code.EndsWith("\r"))
				code = code.Substring(0, code.Length - 1);

			return code;
		}

		#endregion
	}
}
