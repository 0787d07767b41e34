// The program's side of the exchange with the POS terminals ("Обмен с POS", WbpImport): it
// listens for the terminals, reads their requests, hands each to the PrepiParseData handler of
// its command, writes the answer back, logs to the page's log file and shows the exchange in
// the page's text view (CollPos).
//
// The frame layout is the one the handlers build and take. One frame each way, integers
// little-endian:
//   bytes 0-2  zero
//   byte 3     the command of a request, or the status the handler answered with
//   bytes 4-7  n, the length of the data
//   n bytes    the data
//   2 bytes    PrepiParseData.CRC16 (X.25) of all the bytes before them
// A request's data starts with the terminal's code (posterm.IdPOS) as a length byte and its
// cp866 bytes; the rest is the command's own data:
//   1  a table; its number (1 groups, 2 goods, 4 operators, 5 payment types, 9 cards, 20 prices,
//      21 units and bar codes, 29 departments, 32 partners, 33 revisions current), then a byte
//      that is not 0 to send only the new prices not sent yet (20). The terminal's revision of
//      the table is read from its revision table (100 int32, table n at (n-1)*4, kept with the
//      terminal), which then takes the revision the table's block was sent at.
//   3  the tables newer than the terminal's; the data, when given, is the revision table the
//      terminal reports (all zeros to load everything again), which is kept.
//   5 receipts, 9 firmware update, 10 a file to the terminal, 11 a file from the terminal,
//   14 stock, 18 an incoming or a return to the supplier, 21 an inventory, 32 purchase prices.
// A frame whose CRC does not match, or from an unknown terminal, or with an unknown command, is
// answered with status 228 and no data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation
{
	class Server
	{
		const byte Refused = 228;

		readonly int port;
		readonly int kvstring;
		readonly CollPos collpos;
		readonly StreamWriter sw;
		readonly List<TcpClient> clients = new List<TcpClient> ();
		readonly object handlersLock = new object ();
		TcpListener listener;

		public Server (int port, int kvstring, CollPos collpos, StreamWriter sw)
		{
			this.port = port;
			this.kvstring = kvstring;
			this.collpos = collpos;
			this.sw = sw;
		}

		/// <summary>Starts listening on the loopback address at the port.</summary>
		public void ListStart ()
		{
			listener = new TcpListener (IPAddress.Loopback, port);
			listener.Start ();
			new Thread (Accept) { IsBackground = true }.Start ();
		}

		/// <summary>Stops listening and closes the terminals' connections.</summary>
		public void ListClose ()
		{
			listener?.Stop ();
			lock (clients) {
				foreach (TcpClient client in clients)
					client.Close ();
				clients.Clear ();
			}
		}

		void Accept ()
		{
			try {
				while (true) {
					TcpClient client = listener.AcceptTcpClient ();
					lock (clients)
						clients.Add (client);
					new Thread (() => Serve (client)) { IsBackground = true }.Start ();
				}
			} catch (SocketException) {
			} catch (ObjectDisposedException) {
			}
		}

		/// <summary>Answers the terminal's requests, one after another, until it disconnects.</summary>
		void Serve (TcpClient client)
		{
			try {
				NetworkStream stream = client.GetStream ();
				byte [] frame;
				while ((frame = ReadFrame (stream)) != null) {
					byte [] answer = Answer (frame);
					stream.Write (answer, 0, answer.Length);
				}
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			} finally {
				lock (clients)
					clients.Remove (client);
				client.Close ();
			}
		}

		static byte [] ReadFrame (Stream stream)
		{
			byte [] header = new byte [8];
			if (!ReadAll (stream, header, 0, 8))
				return null;
			int length = BitConverter.ToInt32 (header, 4);
			if (length < 0)
				return null;
			byte [] frame = new byte [8 + length + 2];
			header.CopyTo (frame, 0);
			return ReadAll (stream, frame, 8, length + 2) ? frame : null;
		}

		static bool ReadAll (Stream stream, byte [] buffer, int offset, int count)
		{
			while (count > 0) {
				int read = stream.Read (buffer, offset, count);
				if (read <= 0)
					return false;
				offset += read;
				count -= read;
			}
			return true;
		}

		byte [] Answer (byte [] frame)
		{
			int length = frame.Length - 10;
			if (BitConverter.ToUInt16 (frame, frame.Length - 2) != PrepiParseData.CRC16 (frame, 0, frame.Length - 2)) {
				Log ("?", "?", " ошибка контрольной суммы ");
				return Seal (new byte [10], Refused);
			}

			byte command = frame [3];
			int codeLength = length > 0 ? frame [8] : 0;
			if (length < 1 + codeLength)
				return Seal (new byte [10], Refused);
			string idpos = PrepiParseData.cp866.GetString (frame, 9, codeLength);
			byte [] data = new byte [length - 1 - codeLength];
			Array.Copy (frame, 9 + codeLength, data, 0, data.Length);

			POSterm postm = POSterm.GetByCode (idpos);
			if (postm == null) {
				Log (idpos, idpos, " терминал отсутствует в базе ");
				return Seal (new byte [10], Refused);
			}

			int nompoz = -1, nompozs = -1;
			lock (collpos)
				collpos.CreateNach (kvstring, ref nompoz, ref nompozs, idpos,
					DateTime.Now + " " + postm.Name + " : команда " + command + Environment.NewLine, postm.Name);

			string message = string.Empty;
			byte [] buff = null;
			byte status;
			try {
				lock (handlersLock)
					status = Handle (postm, command, data, ref message, out buff);
			} catch (Exception ex) {
				message = " ошибка : " + ex.Message;
				status = Refused;
				buff = null;
			}
			if (buff == null || buff.Length < 10)
				buff = new byte [10];

			lock (collpos)
				collpos.CreateKon (kvstring, ref nompoz, ref nompozs, idpos, "    ответ " + status + message + Environment.NewLine, postm.Name);
			Log (idpos, postm.Name, " команда " + command + " : " + status + message);
			return Seal (buff, status);
		}

		/// <summary>Runs the handler of the command; the status it answers with, and its data in buff when it has any.</summary>
		static byte Handle (POSterm postm, byte command, byte [] data, ref string message, out byte [] buff)
		{
			buff = null;
			switch (command) {
			case 1:
				return Table (postm, data, ref message, out buff);
			case 3:
				if (data.Length == 400) {
					postm.TabReviz = data;
					postm.CommitChanges ();
				}
				return PrepiParseData.SpisIzTable (postm, ref message, out buff);
			case 5:
				return PrepiParseData.ZapChecks (data, ref message);
			case 9:
				return PrepiParseData.Obnovl (data, out buff, ref message);
			case 10:
				return PrepiParseData.RevCopFile (data, out buff, ref message);
			case 11:
				return PrepiParseData.CopFile (postm.IdPOS, data, ref message);
			case 14:
				return PrepiParseData.TablOstat (data, postm.IdFkassa, postm.IdnFkassa, ref message, out buff);
			case 18:
				return PrepiParseData.ZapPrihod (postm, data, ref message);
			case 21:
				return PrepiParseData.ZapInvent (postm, data, ref message);
			case 32:
				return PrepiParseData.TablCenPost (data, ref message, out buff);
			default:
				message = " неизвестная команда ";
				return Refused;
			}
		}

		/// <summary>
		/// Sends the table newer than the revision the terminal holds of it; the terminal then holds
		/// the revision the table's block was sent at.
		/// </summary>
		static byte Table (POSterm postm, byte [] data, ref string message, out byte [] buff)
		{
			buff = null;
			byte table = data.Length > 0 ? data [0] : (byte) 0;
			int slot = (table - 1) * 4;
			uint nomrev = table > 0 ? BitConverter.ToUInt32 (postm.TabReviz, slot) : 0;
			byte status;
			switch (table) {
			case 1: status = PrepiParseData.GroupTov (nomrev, ref message, out buff); break;
			case 2: status = PrepiParseData.TablTov (nomrev, postm.SpIdProekt (), ref message, out buff); break;
			case 4: status = PrepiParseData.TablOperator (nomrev, ref message, out buff); break;
			case 5: status = PrepiParseData.TablFormOpl (nomrev, ref message, out buff); break;
			case 9: status = PrepiParseData.TablInfKart (nomrev, ref message, out buff); break;
			case 20: status = PrepiParseData.TablCen (postm, postm.SpIdProekt (), ref message, out buff, data.Length > 1 && data [1] != 0); break;
			case 21: status = PrepiParseData.TablEdizm (nomrev, postm.SpIdProekt (), ref message, out buff); break;
			case 29: status = PrepiParseData.TablSpko (postm, nomrev, ref message, out buff); break;
			case 32: status = PrepiParseData.TablPartners (nomrev, ref message, out buff); break;
			case 33: status = PrepiParseData.TablDocSkid (nomrev, ref message, out buff); break;
			default:
				message = " неизвестная таблица " + table;
				return Refused;
			}
			if (buff != null && buff.Length > 16 && buff [12] == table && BitConverter.ToUInt32 (buff, 13) > nomrev) {
				Array.Copy (buff, 13, postm.TabReviz, slot, 4);
				postm.CommitChanges ();
			}
			return status;
		}

		/// <summary>Puts the status in the answer and its CRC in the last two bytes.</summary>
		static byte [] Seal (byte [] buff, byte status)
		{
			buff [3] = status;
			BitConverter.GetBytes (PrepiParseData.CRC16 (buff, 0, buff.Length - 2)).CopyTo (buff, buff.Length - 2);
			return buff;
		}

		void Log (string idpos, string namepos, string message)
		{
			if (sw == null)
				return;
			lock (sw) {
				sw.WriteLine (DateTime.Now + " " + namepos + " (" + idpos + ") " + message);
				sw.Flush ();
			}
		}
	}
}
