// Stand-in for the MonoTorrent library (a BitTorrent client), which no package registry here
// serves: only the members that 018's UpdateInstaller calls. It finds no peers: a torrent that is
// started stays downloading with no progress until it is stopped, so the installer's wait runs
// out and it goes on as it does when a download fails.
using System;
using System.IO;
using System.Net;
using MonoTorrent.Common;

namespace MonoTorrent.Common
{
	public enum TorrentState
	{
		Stopped,
		Downloading,
		Seeding,
		Error
	}

	public class Torrent
	{
		public string Path { get; private set; }

		/// <summary>Reads a torrent file; a missing one throws, as a torrent that can't be read does.</summary>
		public static Torrent Load (string path)
		{
			if (!File.Exists (path))
				throw new FileNotFoundException ("The torrent file does not exist.", path);
			return new Torrent { Path = path };
		}
	}
}

namespace MonoTorrent.Client
{
	public class EngineSettings
	{
	}

	public class TorrentSettings
	{
		public bool EnablePeerExchange { get; set; }
	}

	public class SocketListener
	{
		public SocketListener (IPEndPoint endPoint)
		{
			EndPoint = endPoint;
		}

		public IPEndPoint EndPoint { get; }
	}

	/// <summary>The loop of a part of the engine; aborting it stops nothing that runs here.</summary>
	public class MainLoop
	{
		public void Abort ()
		{
		}
	}

	public class NetworkIO
	{
		public static MainLoop MainLoop { get; } = new MainLoop ();
	}

	public class DiskManager
	{
		public static MainLoop IOLoop { get; } = new MainLoop ();

		public void Flush (TorrentManager manager)
		{
		}
	}

	public class TorrentStateChangedEventArgs : EventArgs
	{
		public TorrentStateChangedEventArgs (TorrentState oldState, TorrentState newState)
		{
			OldState = oldState;
			NewState = newState;
		}

		public TorrentState OldState { get; }
		public TorrentState NewState { get; }
	}

	public class Error
	{
		public Exception Exception { get; set; }
	}

	public class TorrentManager : IDisposable
	{
		public TorrentManager (Torrent torrent, string savePath, TorrentSettings settings)
		{
			Torrent = torrent;
			SavePath = savePath;
		}

		public Torrent Torrent { get; }
		public string SavePath { get; }
		public TorrentState State { get; private set; }
		/// <summary>The percent downloaded; with no peers it stays 0.</summary>
		public double Progress => 0;
		public Error Error => null;

		public event EventHandler<TorrentStateChangedEventArgs> TorrentStateChanged;

		public void Start () => SetState (TorrentState.Downloading);

		public void Stop () => SetState (TorrentState.Stopped);

		void SetState (TorrentState state)
		{
			TorrentState old = State;
			State = state;
			TorrentStateChanged?.Invoke (this, new TorrentStateChangedEventArgs (old, state));
		}

		public void Dispose ()
		{
		}
	}

	public class ClientEngine : IDisposable
	{
		public ClientEngine (EngineSettings settings, SocketListener listener)
		{
		}

		public static MainLoop MainLoop { get; } = new MainLoop ();

		public bool LocalPeerSearchEnabled { get; set; }

		public DiskManager DiskManager { get; } = new DiskManager ();

		public void Register (TorrentManager manager)
		{
		}

		public void Unregister (TorrentManager manager)
		{
		}

		public void Dispose ()
		{
		}
	}
}
