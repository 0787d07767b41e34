/*
 * Tracks which server plugin instances are running and controls their lifecycle. Start walks the
 * enabled server records and builds an instance for each one not already running. It calls Reinit
 * on that instance and skips it unless its license status is Valid. It then starts the instance
 * and stores it by record id only if it reports IsRunning. Start, Stop, StopServer and the
 * running-server queries all take serversLock around runningServers, so concurrent calls see one
 * consistent dictionary. Start failures go to the access-denied handlers or the error log rather
 * than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;

namespace Warehouse.Server
{
    public static class ServerDomain
    {
        /// <summary>
        /// Keyed by server record id; holds only instances that reported IsRunning after Start.
        /// </summary>
        private static readonly Dictionary<long, ServerBase> runningServers = new Dictionary<long, ServerBase>();

        private static readonly object serversLock = new object();

        /// <summary>
        /// Filled on the first read of AllServers and reused afterwards.
        /// </summary>
        private static ServerInfo[] allServers;

        public static ServerInfo[] AllServers
        {
            get
            {
                var value = ServerDomain.allServers;

                if (value == null)
                {
                    // Builds one ServerInfo per ServerBase extension registered at the path that
                    // ServerBase declares as its add-in extension point.
                    value = (from ServerBase srv in Mono.Addins.AddinManager.GetExtensionObjects("/Warehouse/Business/Server") select new ServerInfo(srv)).ToArray();
                    ServerDomain.allServers = value;
                }

                return value;
            }
        }

        /// <summary>
        /// Receives the server name and the text after the ACCESS_DENIED: prefix. When unset, the
        /// failure is only logged.
        /// </summary>
        public static Action<string, string> AccessDeniedHandler { get; set; }

        public static Action<string, string, string> AccessDeniedHttpsHandler { get; set; }

        public static bool HasRunningServers
        {
            get
            {
                lock (serversLock) return runningServers.Count > 0;
            }
        }

        public static IEnumerable<KeyValuePair<long, ServerBase>> RunningServers
        {
            get
            {
                // Returns a copied list, so callers can enumerate it after the lock is released
                // while servers start or stop.
                lock (serversLock) return runningServers.ToList();
            }
        }

        public static void Start()
        {
            lock (serversLock)
            {
                foreach (var record in ServerEntity.GetAll().Where(s => s.Enabled))
                {
                    // Skipping ids already present lets Start be called again to bring up newly
                    // enabled servers without touching running ones.
                    if (runningServers.ContainsKey(record.Id))
                        continue;

                    var inst = record.CreateInstance();
                    if (inst == null)
                        continue;

                    // Reinit runs before Status is read, so the license check sees the instance's
                    // reinitialised state.
                    inst.Reinit();

                    if (inst.Status != LicenseConsumerStatus.Valid)
                    {
                        ErrorHandling.LogError($"Server '{record.Name}' skipped — license {inst.LicenseType} required.");
                        continue;
                    }

                    try
                    {
                        inst.Start();

                        if (inst.IsRunning)
                        {
                            runningServers[record.Id] = inst;
                        }
                        else
                        {
                            // Start() was called but server is not running — distinguish cause.
                            if (inst.LastError != null && inst.LastError.StartsWith("ACCESS_DENIED:"))
                            {
                                // Port + user level known: show named dialog for HTTP server.
                                var rest = inst.LastError.Substring(14); // "port|user"
                                // The prefix is 14 characters, so "ACCESS_DENIED:8080|user" leaves
                                // "8080|user". A message starting with ACCESS_DENIED_HTTPS: never
                                // enters this branch, because its 14th character is an underscore,
                                // not a colon.
                                if (AccessDeniedHandler != null)
                                {
                                    AccessDeniedHandler(record.Name, rest);
                                }
                                else
                                {
                                    ErrorHandling.LogError($"Server '{record.Name}' failed to start: {rest}");
                                }
                            }
                            else if (inst.LastError != null && inst.LastError.StartsWith("ACCESS_DENIED_HTTPS:"))
                            {
                                // The message is split on '|'. The second piece is passed as port
                                // and user and the third as network target, and any missing piece
                                // becomes an empty string.
                                var parts = inst.LastError.Split('|');
                                var portAndUser = parts.Length > 1 ? parts[1] : string.Empty;
                                var networkTarget = parts.Length > 2 ? parts[2] : string.Empty;
                                if (AccessDeniedHttpsHandler != null)
                                {
                                    AccessDeniedHttpsHandler(record.Name, portAndUser, networkTarget);
                                }
                                else
                                {
                                    ErrorHandling.LogError($"Server '{record.Name}' failed to start (HTTPS port reservation): {portAndUser}");
                                }
                            }
                            else
                            {
                                ErrorHandling.LogError($"Server '{record.Name}' failed to start: {inst.LastError}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from one server is logged, and the loop continues with the
                        // next record.
                        ErrorHandling.LogException(ex);
                    }
                }
            }
        }

        public static void Stop()
        {
            lock (serversLock)
            {
                foreach (var kv in runningServers)
                {
                    try { kv.Value.Stop(); }
                    catch (Exception ex) { ErrorHandling.LogException(ex); }
                }
                // The dictionary is cleared even when some Stop calls threw, so those instances
                // are no longer tracked.
                runningServers.Clear();
            }
        }

        public static void Restart()
        {
            // Stop and Start each take the lock separately, so other calls can run between them.
            Stop();
            Start();
        }

        /// <summary>
        /// Stops a specific server instance without affecting others.
        /// Server remains in database — will restart on next application launch.
        /// </summary>
        public static void StopServer(long serverId)
        {
            lock (serversLock)
            {
                if (!runningServers.TryGetValue(serverId, out var s))
                    return;

                try { s.Stop(); }
                catch (Exception ex) { ErrorHandling.LogException(ex); }

                // The entry is removed even if Stop threw.
                runningServers.Remove(serverId);
            }
        }

        /// <summary>
        /// Checks whether a specific server instance is currently running.
        /// </summary>
        public static bool IsServerRunning(long serverId)
        {
            lock (serversLock)
            {
                return runningServers.ContainsKey(serverId);
            }
        }
    }
}
