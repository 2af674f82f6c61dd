// Stand-in for the restaurant back-office REST server (it can't be had here). It answers the
// routes the plug-in's IikoApiClient calls from its own state: one login, the session keys it
// handed out, an entity list, and the production documents imported, which its store-operations
// report then lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace BackOfficeStandIn
{
    /// <summary>
    /// An entity of the server's entity list.
    /// </summary>
    public sealed class Entity
    {
        /// <summary>
        /// The entity's id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The entity's root type, e.g. Account.
        /// </summary>
        public string RootType { get; set; }

        /// <summary>
        /// The entity's name.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// The back-office stand-in: an HTTPS server on 127.0.0.1.
    /// </summary>
    public sealed class BackOfficeServer : IDisposable
    {
        private const string Text = "text/plain";

        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
        };

        private readonly string _login;
        private readonly string _password;
        private readonly List<Entity> _entities;
        private readonly TextWriter _log;
        private readonly HashSet<string> _keys = new HashSet<string>();
        private readonly List<Document> _documents = new List<Document>();
        private WebApplication _app;

        /// <summary>
        /// A server that accepts that login and password and lists those entities; requests are
        /// logged to the writer.
        /// </summary>
        public BackOfficeServer(string login, string password, IEnumerable<Entity> entities, TextWriter log)
        {
            _login = login;
            _password = password;
            _entities = entities.ToList();
            _log = log;
        }

        /// <summary>
        /// The address the server listens on, ending in a slash.
        /// </summary>
        public string BaseAddress { get; private set; }

        /// <summary>
        /// Reads an entity list file (a JSON array of id, rootType, name).
        /// </summary>
        public static List<Entity> LoadEntities(string path)
        {
            return JsonSerializer.Deserialize<List<Entity>>(File.ReadAllText(path), Json);
        }

        /// <summary>
        /// Starts listening with TLS on 127.0.0.1 at that port, showing that certificate (which
        /// needs its private key).
        /// </summary>
        public void Start(int port, X509Certificate2 certificate)
        {
            BaseAddress = $"https://127.0.0.1:{port}/";
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(options =>
                options.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
            _app = builder.Build();
            _app.Run(Serve);
            _app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until the host stops on Ctrl+C or SIGTERM.
        /// </summary>
        public void WaitForShutdown() => _app.WaitForShutdown();

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            if (_app != null)
            {
                _app.StopAsync().GetAwaiter().GetResult();
                _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        private async Task Serve(HttpContext context)
        {
            string requestBody;
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                requestBody = await reader.ReadToEndAsync();
            }

            // One request at a time, so the state is only touched under this lock.
            (int, string, string) answer;
            lock (_keys)
            {
                answer = Answer(context.Request, requestBody);
            }
            var (status, contentType, body) = answer;
            _log.WriteLine($"{context.Request.Method} {context.Request.Path} -> {status} {body.Length} chars");
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength = bytes.Length;
            await context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

        private (int, string, string) Answer(HttpRequest request, string requestBody)
        {
            var query = HttpUtility.ParseQueryString(request.QueryString.Value ?? "");
            switch (request.Path.Value)
            {
                case "/resto/api/auth":
                    if (query["login"] != _login || query["pass"] != _password)
                    {
                        return (401, Text, "Wrong login or password");
                    }
                    var key = Guid.NewGuid().ToString();
                    _keys.Add(key);
                    return (200, Text, key);

                case "/resto/api/logout":
                    return _keys.Remove(query["key"] ?? "") ? (200, Text, "") : (401, Text, "Unknown key");
            }

            var sessionKey = query["key"] ?? request.Cookies["key"];
            if (sessionKey == null || !_keys.Contains(sessionKey))
            {
                return (401, Text, "Token is expired or invalid");
            }

            switch (request.Path.Value)
            {
                case "/resto/api/v2/entities/list":
                    var list = _entities
                        .Where(e => e.RootType == query["rootType"])
                        .Select(e => new { id = e.Id, rootType = e.RootType, name = e.Name });
                    return (200, "application/json", JsonSerializer.Serialize(list, Json));

                case "/resto/api/documents/import/productionDocument" when request.Method == "POST":
                    return (200, "application/xml", Import(requestBody).ToString());

                case "/resto/api/reports/storeOperations":
                    return Report(query["dateFrom"], query["dateTo"], query["documentType"]);
            }

            return (404, Text, "No such route");
        }

        /// <summary>
        /// Takes a production document: it needs at least one item, each with a product id and an
        /// amount; it gets the next free number.
        /// </summary>
        private XElement Import(string xml)
        {
            var document = new Document();
            string error = null;
            try
            {
                var root = XDocument.Parse(xml).Root;
                document.Date = (DateTime)root.Element("dateIncoming");
                foreach (var item in root.Element("items")?.Elements("item") ?? Enumerable.Empty<XElement>())
                {
                    document.Items.Add(((Guid)item.Element("productId"), (decimal)item.Element("amount")));
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentNullException || e is System.Xml.XmlException)
            {
                error = "Malformed document: " + e.Message;
            }

            if (error == null && document.Items.Count == 0)
            {
                error = "Document has no items";
            }
            if (error == null)
            {
                document.Number = (_documents.Count + 1).ToString("D5", CultureInfo.InvariantCulture);
                _documents.Add(document);
            }

            return new XElement("documentValidationResult",
                new XElement("valid", error == null ? "true" : "false"),
                new XElement("documentNumber", document.Number),
                error == null ? null : new XElement("errorMessage", error));
        }

        /// <summary>
        /// One row per item of each production document dated within the two days (dd.MM.yyyy,
        /// both included).
        /// </summary>
        private (int, string, string) Report(string dateFrom, string dateTo, string documentType)
        {
            if (!DateTime.TryParseExact(dateFrom, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
                || !DateTime.TryParseExact(dateTo, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var to))
            {
                return (400, Text, "dateFrom and dateTo must be dd.MM.yyyy");
            }

            var rows = _documents
                .Where(d => documentType == null || documentType == "PRODUCTION_DOCUMENT")
                .Where(d => d.Date >= from && d.Date < to.AddDays(1))
                .SelectMany(d => d.Items.Select(i => new XElement("storeReportItemDto",
                    new XElement("documentNum", d.Number),
                    new XElement("date", d.Date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
                    new XElement("product", i.Product))));
            return (200, "application/xml", new XElement("storeReportItemDtoes", rows).ToString());
        }

        private sealed class Document
        {
            public string Number { get; set; }

            public DateTime Date { get; set; }

            public List<(Guid Product, decimal Amount)> Items { get; } = new List<(Guid, decimal)>();
        }
    }
}
