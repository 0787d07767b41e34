/*
 * Builds HttpClient instances whose TCP connections are opened by ConnectIPv4First instead of the
 * handler's own resolver, and provides helpers around that path. ResolveAsync asks DNS for IPv4
 * addresses, falls back to IPv6, and as a last resort uses a remembered address. ConnectIPv4First
 * tries the results in order and records the one that connects through Remember. Remembered
 * addresses live in one case-insensitive dictionary that Known loads lazily from a JSON file and
 * Remember rewrites when a host's address changes. Describe turns network exceptions into user
 * messages, and TestAsync checks address, DNS, port, certificate and HTTP in sequence, reporting
 * each layer as a TestStep.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Text.Json;

using Warehouse.Data;

namespace Warehouse.Business
{
    /// <summary>
    /// Cliente HTTPS para los servicios de nube, el mismo en Windows y Linux.
    ///
    /// La conexión la abre <see cref="ConnectIPv4First"/>: el nombre se resuelve aquí
    /// (primero IPv4, después IPv6) y se recuerda la última dirección que conectó, para
    /// seguir funcionando cuando el DNS no responde.
    /// </summary>
    public static class CloudHttp
    {
        /// <summary>
        /// Cliente con la política de red de la casa: conexión propia (IPv4 primero)
        /// y conexiones del pool renovadas cada cinco minutos.
        /// </summary>
        public static HttpClient CreateClient(string baseUrl, TimeSpan? timeout = null)
        {
            // Because ConnectCallback is set, every new connection resolves and connects through
            // ConnectIPv4First, including connections reopened after the five-minute pool
            // lifetime, so a changed DNS answer is picked up at the next renewal.
            var handler = new SocketsHttpHandler
            {
                ConnectCallback = ConnectIPv4First,
                PooledConnectionLifetime = TimeSpan.FromMinutes(5),
            };
            // Without an explicit timeout a request may run for 600 seconds, ten minutes;
            // TestAsync passes 20 seconds instead.
            var client = new HttpClient(handler) { Timeout = timeout ?? TimeSpan.FromSeconds(600) };
            // A null or blank base URL, as TestAsync passes, leaves BaseAddress unset, so requests
            // then need absolute URIs; a non-blank but malformed URL makes the Uri constructor
            // throw.
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                client.BaseAddress = new Uri(baseUrl);
            }
            return client;
        }

        /// <summary>
        /// Como Dns.GetHostAddressesAsync, pero primero consulta IPv4, solo si no hay
        /// direcciones IPv4 consulta IPv6 y, si no hay ninguna, usa la última dirección
        /// buena conocida.
        /// </summary>
        public static async Task<IPAddress[]> ResolveAsync(string host, CancellationToken cancellation = default)
        {
            // A literal IP needs no lookup and is returned as is, without touching the remembered
            // addresses.
            if (IPAddress.TryParse(host, out var direct))
            {
                return new[] { direct };
            }

            IPAddress[] ipv4 = Array.Empty<IPAddress>();
            IPAddress[] ipv6 = Array.Empty<IPAddress>();
            try
            {
                // Any SocketException from the A lookup is swallowed, leaving ipv4 empty so that
                // the AAAA lookup runs.
                ipv4 = await Dns.GetHostAddressesAsync(host, AddressFamily.InterNetwork, cancellation).ConfigureAwait(false);
            }
            catch (SocketException)
            {
                // sin registro A; se prueba el AAAA
            }
            // IPv6 is queried only when IPv4 gave nothing, so a host with both record types yields
            // IPv4 addresses only.
            if (ipv4.Length == 0)
            {
                try
                {
                    // If this lookup throws and nothing is remembered for the host, the exception
                    // filter lets the SocketException escape to the caller; with a remembered
                    // address it is caught and the fallback below applies.
                    ipv6 = await Dns.GetHostAddressesAsync(host, AddressFamily.InterNetworkV6, cancellation).ConfigureAwait(false);
                }
                catch (SocketException) when (KnownAddress(host) is not null)
                {
                    // sin registros: la memoria decide más abajo
                }
            }
            var resolved = ipv4.Concat(ipv6).ToList();
            // The remembered address is used only when both lookups produced nothing, for example
            // when IPv4 throws and IPv6 returns an empty array; if nothing is remembered either,
            // an empty array is returned and ConnectIPv4First reports HostNotFound.
            if (resolved.Count == 0)
            {
                var known = KnownAddress(host);
                if (known is not null)
                {
                    resolved.Add(known);
                }
            }
            return resolved.ToArray();
        }

        /// <summary>
        /// Path of the JSON file that stores the remembered addresses as pairs of host name and
        /// address text.
        /// </summary>
        private static string KnownFile =>
            Path.Combine(StoragePaths.UserAppDataFolder, "cloud-hosts.json");

        /// <summary>
        /// This is null until the first Known call; after that, every lookup and every Remember
        /// call shares the same dictionary for the life of the process.
        /// </summary>
        private static ConcurrentDictionary<string, string>? known;
        private static readonly object knownLock = new object();

        /// <summary>
        /// Double-checked lazy load: the unlocked check serves the common case, and the second
        /// check under the lock keeps two threads from both reading the file.
        /// </summary>
        private static ConcurrentDictionary<string, string> Known()
        {
            if (known is not null)
            {
                return known;
            }
            lock (knownLock)
            {
                if (known is not null)
                {
                    return known;
                }
                // Keys compare without regard to case, so "Example.com" and "example.com" share
                // one entry.
                var loaded = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    if (File.Exists(KnownFile))
                    {
                        var data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(KnownFile));
                        // A file containing the JSON literal null deserializes to null and yields
                        // an empty memory.
                        foreach (var entry in data ?? new Dictionary<string, string>())
                        {
                            loaded[entry.Key] = entry.Value;
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
                {
                    // la memoria es una ayuda, no una dependencia
                }
                // An unreadable, forbidden or malformed file still produces an empty dictionary.
                // That dictionary is cached, so the file is not read again in this process even if
                // it is later repaired.
                return known = loaded;
            }
        }

        /// <summary>Última dirección buena conocida de un nombre (sin consultar el DNS).</summary>
        public static IPAddress? KnownAddress(string host)
        {
            // A null host is looked up as an empty string, and an entry whose text does not parse
            // as an address counts as absent.
            return Known().TryGetValue(host ?? string.Empty, out var text)
                && IPAddress.TryParse(text, out var address) ? address : null;
        }

        private static void Remember(string host, IPAddress address)
        {
            if (string.IsNullOrEmpty(host) || IPAddress.TryParse(host, out _))
            {
                return; // los literales ya son su propio recordatorio
            }
            var memory = Known();
            var text = address.ToString();
            // Writing only on change keeps steady traffic from rewriting the file on every new
            // connection.
            if (memory.TryGetValue(host, out var previous) && previous == text)
            {
                return; // sin escrituras a cada petición
            }
            // The in-memory entry is updated before the write, so the process keeps using the new
            // address even when saving fails.
            memory[host] = text;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(KnownFile)!);
                // The whole memory is serialized from a snapshot copy, replacing the file with
                // every remembered host.
                File.WriteAllText(KnownFile, JsonSerializer.Serialize(new Dictionary<string, string>(memory)));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // memoria de sólo lectura: se sigue con la del proceso
            }
        }

        /// <summary>
        /// Prueba las direcciones resueltas una tras otra, en el orden de
        /// <see cref="ResolveAsync"/>: la primera que conecta se recuerda y se usa.
        /// </summary>
        private static async ValueTask<Stream> ConnectIPv4First(SocketsHttpConnectionContext context, CancellationToken cancellation)
        {
            var endpoint = context.DnsEndPoint;
            // ResolveAsync may itself throw a SocketException when no address is found and nothing
            // is remembered; that exception leaves the callback as the connection failure.
            var addresses = await ResolveAsync(endpoint.Host, cancellation).ConfigureAwait(false);
            if (addresses.Length == 0)
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }

            Exception? last = null;
            var port = endpoint.Port;
            // Addresses are tried in ResolveAsync order, IPv4 before IPv6, and each attempt gets a
            // fresh socket whose family matches the address.
            foreach (var address in addresses)
            {
                var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
                {
                    NoDelay = true,
                };
                try
                {
                    await socket.ConnectAsync(new IPEndPoint(address, port), cancellation).ConfigureAwait(false);
                    Remember(endpoint.Host, address);
                    // The returned stream owns the socket, so when the handler disposes the
                    // stream, the connection is closed.
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch (Exception ex) when (ex is SocketException || ex is OperationCanceledException)
                {
                    // The failed socket is disposed before the next attempt, so only the
                    // successful socket outlives the loop.
                    socket.Dispose();
                    last = ex;
                    // Una cancelación real se propaga en vez de pasar a la
                    // siguiente dirección.
                    if (cancellation.IsCancellationRequested)
                    {
                        throw;
                    }
                }
            }
            // When every address fails, the exception from the last attempt is thrown, so the
            // message Describe builds reflects the last address tried.
            throw last ?? new SocketException((int)SocketError.HostUnreachable);
        }

        /// <summary>Explica un fallo de red en palabras de quien mira la caja, no del .NET.</summary>
        public static string Describe(Exception error, string serverUrl)
        {
            // Messages name only the host; a string that is not an absolute URL is used whole as
            // the host.
            var host = HostOf(serverUrl);
            // The exception and its inner exceptions are checked outermost first, and the first
            // recognized one decides the message; for example, an HttpRequestException wrapping a
            // SocketException with HostNotFound yields the DNS text.
            for (Exception? current = error; current is not null; current = current.InnerException)
            {
                // Socket error codes not listed here fall through to the authentication and
                // timeout checks on the same exception, and then to the next inner exception.
                if (current is SocketException socket)
                {
                    switch (socket.SocketErrorCode)
                    {
                        case SocketError.HostNotFound:
                        case SocketError.TryAgain:
                        case SocketError.NoData:
                            return string.Format(Translator.GetString(
                                "The name of the server ({0}) could not be resolved. Check the DNS of this computer: with an IPv6 DNS server that does not answer, Windows fails even if ping works. Try Test connection in the import/export settings."),
                                host);
                        case SocketError.ConnectionRefused:
                            return string.Format(Translator.GetString(
                                "The server {0} refused the connection: the port is closed or the service is stopped."),
                                host);
                        case SocketError.NetworkUnreachable:
                        case SocketError.TimedOut:
                        case SocketError.HostUnreachable:
                            return string.Format(Translator.GetString(
                                "The server {0} does not answer: check the Internet connection and the firewall of this computer."),
                                host);
                    }
                }
                if (current is System.Security.Authentication.AuthenticationException)
                {
                    return string.Format(Translator.GetString(
                        "The certificate of {0} could not be validated: check the date of this computer and that no proxy or antivirus intercepts the connection."),
                        host);
                }
                // HttpClient reports its Timeout elapsing as a TaskCanceledException, so such a
                // request reads as a slow server; a cancellation by the caller is worded the same
                // way.
                if (current is TaskCanceledException or TimeoutException)
                {
                    return string.Format(Translator.GetString(
                        "The server {0} took too long to answer. Try again."), host);
                }
            }
            // The status code is read only from the outermost exception, and only after no inner
            // exception matched; for example, a 503 gives "answered with an error (503)".
            if (error is HttpRequestException http && http.StatusCode.HasValue)
            {
                return string.Format(Translator.GetString(
                    "The server {0} answered with an error ({1})."), host, (int)http.StatusCode.Value);
            }
            // Anything else shows the raw messages of the exception and its direct inner
            // exception, not any deeper ones.
            return error.Message + (error.InnerException is null ? string.Empty : " " + error.InnerException.Message);
        }

        private static string HostOf(string url)
        {
            return Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out var uri) ? uri.Host : url ?? string.Empty;
        }

        /// <summary>
        /// One row of the TestAsync report: the layer tested, whether it passed, and the address,
        /// error text or other detail shown next to it.
        /// </summary>
        public sealed class TestStep
        {
            public string Name { get; set; } = string.Empty;
            public bool Ok { get; set; }
            public string Detail { get; set; } = string.Empty;
        }

        /// <summary>
        /// "Probar la conexión": recorre las capas del camino (dirección, DNS, puerto,
        /// certificado, respuesta HTTP) y dice dónde se corta. Si el DNS no resuelve se
        /// sigue con la última dirección conocida, si la hay.
        /// </summary>
        public static async Task<List<TestStep>> TestAsync(string url, CancellationToken cancellation = default)
        {
            // Steps are appended in the order the layers are reached, and the method returns at
            // the first layer that blocks the rest, so the last step shown is where the path
            // breaks.
            var steps = new List<TestStep>();
            // Both http and https URLs pass this check; any other scheme or a relative URL ends
            // the test with a single failed Address step.
            if (!Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out var uri)
                || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            {
                steps.Add(new TestStep { Name = Translator.GetString("Address"), Ok = false,
                    Detail = Translator.GetString("The URL is not valid (it must start with https://).") });
                return steps;
            }
            steps.Add(new TestStep { Name = Translator.GetString("Address"), Ok = true, Detail = uri.Host + ":" + uri.Port });

            IPAddress[] ipv4 = Array.Empty<IPAddress>();
            try
            {
                // Unlike ResolveAsync, the test queries both families separately so the user sees
                // each result, and it does not consult the memory at this point.
                ipv4 = await Dns.GetHostAddressesAsync(uri.Host, AddressFamily.InterNetwork, cancellation).ConfigureAwait(false);
                steps.Add(new TestStep { Name = "DNS IPv4", Ok = ipv4.Length > 0,
                    Detail = ipv4.Length > 0 ? string.Join(", ", ipv4.Select(a => a.ToString())) : Translator.GetString("no address") });
            }
            catch (SocketException ex)
            {
                steps.Add(new TestStep { Name = "DNS IPv4", Ok = false, Detail = ex.Message });
            }
            try
            {
                var ipv6 = await Dns.GetHostAddressesAsync(uri.Host, AddressFamily.InterNetworkV6, cancellation).ConfigureAwait(false);
                // A successful AAAA lookup counts as a pass even when it returns no addresses.
                steps.Add(new TestStep { Name = "DNS IPv6", Ok = true,
                    Detail = ipv6.Length > 0 ? string.Join(", ", ipv6.Select(a => a.ToString())) : Translator.GetString("no address (normal)") });
            }
            catch (SocketException ex)
            {
                // sin registro AAAA no hay IPv6: eso no es un fallo
                steps.Add(new TestStep { Name = "DNS IPv6", Ok = ipv4.Length > 0,
                    Detail = ex.Message + (ipv4.Length > 0 ? " " + Translator.GetString("(ignored: IPv4 works)") : string.Empty) });
            }
            // Only IPv4 addresses or the remembered one feed the port test; when neither exists,
            // the report ends after the DNS steps even if IPv6 addresses were found.
            if (ipv4.Length == 0)
            {
                // El DNS no resolvió pero la memoria sí: la prueba sigue por esa
                // dirección en vez de dar por roto lo que funciona.
                var known = KnownAddress(uri.Host);
                if (known is null)
                {
                    return steps;
                }
                steps.Add(new TestStep { Name = Translator.GetString("Last known address"), Ok = true,
                    Detail = known + " " + Translator.GetString("(used while the DNS does not answer)") });
                ipv4 = new[] { known };
            }

            Socket? socket = null;
            try
            {
                // The port test uses a socket of the address's family against the first IPv4
                // address, or the remembered one, which may be the only address tried.
                socket = new Socket(ipv4[0].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // The linked source cancels on whichever comes first, the caller's token or ten
                // seconds, so a silently dropped connection attempt fails quickly instead of
                // waiting for the system's connect timeout.
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation))
                {
                    timeout.CancelAfter(TimeSpan.FromSeconds(10));
                    await socket.ConnectAsync(new IPEndPoint(ipv4[0], uri.Port), timeout.Token).ConfigureAwait(false);
                }
                steps.Add(new TestStep { Name = string.Format(Translator.GetString("Port {0}"), uri.Port), Ok = true,
                    Detail = Translator.GetString("open") });
            }
            catch (Exception ex) when (ex is SocketException or OperationCanceledException)
            {
                // Any cancellation, including one by the caller, is reported as "no answer", while
                // socket errors such as a refused connection show their own message.
                steps.Add(new TestStep { Name = string.Format(Translator.GetString("Port {0}"), uri.Port), Ok = false,
                    Detail = ex is OperationCanceledException ? Translator.GetString("no answer (firewall?)") : ex.Message });
                socket?.Dispose();
                return steps; // sin transporte no hay HTTP que probar
            }

            // For https the socket just connected is handed to a NetworkStream that owns it, so
            // disposing the streams closes it; for http it is closed at once, because the HTTP
            // check opens its own connection.
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                try
                {
                    using (var stream = new NetworkStream(socket, ownsSocket: true))
                    using (var ssl = new SslStream(stream))
                    {
                        // The handshake validates the server certificate against TargetHost with
                        // default validation, so a name mismatch or an untrusted chain throws
                        // AuthenticationException and ends the test here.
                        await ssl.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
                        {
                            TargetHost = uri.Host
                        }, cancellation).ConfigureAwait(false);
                        steps.Add(new TestStep { Name = Translator.GetString("Certificate"), Ok = true,
                            Detail = ssl.SslProtocol.ToString() });
                    }
                }
                catch (Exception ex) when (ex is System.Security.Authentication.AuthenticationException or IOException)
                {
                    steps.Add(new TestStep { Name = Translator.GetString("Certificate"), Ok = false, Detail = ex.Message });
                    return steps;
                }
            }
            else
            {
                socket.Dispose();
            }

            try
            {
                // The HTTP check opens a new connection through CreateClient and ConnectIPv4First,
                // so it exercises the same resolver and memory as real requests, with a 20-second
                // limit.
                using (var client = CreateClient(null, TimeSpan.FromSeconds(20)))
                using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellation).ConfigureAwait(false))
                {
                    // Any status code counts as a pass, since it proves the server answers; for
                    // example, a 404 shows "404 Not Found". With ResponseHeadersRead, the body is
                    // never read.
                    steps.Add(new TestStep { Name = Translator.GetString("HTTP answer"), Ok = true,
                        Detail = ((int)response.StatusCode) + " " + response.ReasonPhrase });
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                // A failure is explained with Describe, so the reason is worded like other network
                // errors.
                steps.Add(new TestStep { Name = Translator.GetString("HTTP answer"), Ok = false, Detail = Describe(ex, url) });
            }
            return steps;
        }

        public static string Format(IEnumerable<TestStep> steps)
        {
            // Each step becomes one line such as "✓ Port 443: open" or "✗ DNS IPv4: no address",
            // and the lines are joined with "\n".
            return string.Join("\n", steps.Select(s => (s.Ok ? "✓ " : "✗ ") + s.Name + ": " + s.Detail));
        }
    }
}
