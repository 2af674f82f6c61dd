/*
 * Talks to the iiko server over HTTP through one lazily created shared instance whose base address
 * comes from configuration. Each public request method first calls Authorize, which fetches a
 * token with the configured login and password and stores it both in _authorizationKey and as a
 * cookie. The method then performs its request and finally calls Logout with that token. Responses
 * are parsed as JSON for account entities and as XML for the production-document import result and
 * the store operations report.
 */
namespace LormeDor.Front.Plugin.DeliveryStick
{
    using Newtonsoft.Json;

    using LormeDor.Front.Plugin.DeliveryStick;

    using LormeDor.Front.Plugin.DeliveryStick.Models;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Http;
    using System.Text;
    using System.Xml.Serialization;
    using RestoPluginContext = Resto.Front.Api.PluginContext;

    public class IikoApiClient
    {

        /// <summary>
        /// Backing field for Instance; the setter lets callers replace the shared client.
        /// </summary>
        private static IikoApiClient _instance;

        private readonly HttpClient _client;

        /// <summary>
        /// Kept so SetCookie can add the token cookie to the same handler the HttpClient sends
        /// through.
        /// </summary>
        private readonly HttpClientHandler _clientHandler;

        private string _authorizationKey;

        public static IikoApiClient Instance
        {
            get { return _instance ?? (_instance = new IikoApiClient()); }
            set { _instance = value; }
        }

        private IikoApiClient()
        {

            _clientHandler = new HttpClientHandler();
            _client = new HttpClient(_clientHandler)
            {
                BaseAddress = new Uri(Properties.Configuration.Default.IikoAddresServer)
            };
        }

        /// <summary>
        /// The response body is taken verbatim as the token. Failures, including an unreachable
        /// server, are only logged, which leaves any previous token in place and lets the request
        /// methods continue with it.
        /// </summary>
        private void Authorize()
        {
            try
            {
                var response = _client.GetAsync($"resto/api/auth?login={Properties.Configuration.Default.IikoLogin}&pass={Properties.Configuration.Default.IikoPassword}")
                    .Result;
                // The logged URL replaces the password with asterisks.
                RestoPluginContext.Log.Info($"Authorize {_client.BaseAddress}resto/api/auth?login={Properties.Configuration.Default.IikoLogin}&pass=***");
                var authorizationKey = response.Content.ReadAsStringAsync().Result;
                _authorizationKey = authorizationKey;
                RestoPluginContext.Log.Info($"Authorize token " + _authorizationKey);

                SetCookie();
            }
            catch (Exception e)
            {
                RestoPluginContext.Log.Error($"{e}");
            }
        }

        private void Logout()
        {
            try
            {
                _ = _client.GetAsync($"resto/api/logout?key={_authorizationKey}")
                                       .Result;
                RestoPluginContext.Log.Info($"Logout {_client.BaseAddress}resto/api/logout?key={_authorizationKey}");
                RestoPluginContext.Log.Info($"Logout with token " + _authorizationKey);
            }
            catch (Exception e)
            {
                RestoPluginContext.Log.Error($"{e}");
            }
        }

        public List<AccountEntity> GetAccountEntities()
        {
            RestoPluginContext.Log.Info($"Getting account entities");

            Authorize();
            var response = _client.GetAsync($"resto/api/v2/entities/list?rootType=Account")
                    .Result;

            var content = response.Content.ReadAsStringAsync().Result;
            RestoPluginContext.Log.Info(content ?? "");
            Logout();

            return JsonConvert.DeserializeObject<List<AccountEntity>>(content);
        }
        /// <summary>
        /// Serialization runs outside the try block, so its exceptions reach the caller. Failures
        /// of the POST or of parsing the reply are logged, followed by Logout, and give null.
        /// </summary>
        public DocumentValidationResult ProductionDocument(ProductionDocumentModel document)
        {
            RestoPluginContext.Log.Info($"Sending ProductionDocument");
            var isl = new XmlSerializer(typeof(ProductionDocumentModel));
            string data;
            // A plain StringWriter reports UTF-16, which XmlSerializer would write into the XML
            // declaration; Utf8StringWriter makes it declare UTF-8 to match the request content
            // encoding.
            using (var stringWriter = new Utf8StringWriter())
            {
                isl.Serialize(stringWriter, document);

                data = stringWriter.ToString();
            }
            var httpContent = new StringContent(data, Encoding.UTF8, "application/xml");

            Authorize();
            try
            {
                var response = _client.PostAsync($"resto/api/documents/import/productionDocument", httpContent).Result;
                RestoPluginContext.Log.Info($"Logout {_client.BaseAddress}resto/api/documents/import/productionDocument");

                RestoPluginContext.Log.Info($"ProductionDocument requestBody " + data);

                var stream = response.Content.ReadAsStreamAsync().Result;
                var serializer = new XmlSerializer(typeof(DocumentValidationResult));

                var result = (DocumentValidationResult)serializer.Deserialize(stream);
                Logout();
                return result;
            }
            catch (Exception e)
            {
                RestoPluginContext.Log.Error($"{e}");
                Logout();
                return null;
            }
        }

        /// <summary>
        /// Requests production-document store operations from the day before the current local date
        /// through today, both formatted dd.MM.yyyy. The token goes in the key query parameter as
        /// well as in the cookie. Unlike ProductionDocument, nothing here is caught, so HTTP or XML
        /// errors reach the caller.
        /// </summary>
        public StoreReportItemDtoes GetStoreReport()
        {
            RestoPluginContext.Log.Info($"Getting account entities");
            var isl = new XmlSerializer(typeof(StoreReportItemDtoes));
            Authorize();
            var response = _client.GetAsync($"resto/api/reports/storeOperations?key={_authorizationKey}&dateFrom={DateTime.Now.AddDays(-1).ToString("dd.MM.yyyy")}&dateTo={DateTime.Now.ToString("dd.MM.yyyy")}&documentType=PRODUCTION_DOCUMENT")
                    .Result;

            var content = response.Content.ReadAsStringAsync().Result;
            RestoPluginContext.Log.Info(content ?? "");
            Logout();
            var stream = response.Content.ReadAsStreamAsync().Result;
            return (StoreReportItemDtoes)isl.Deserialize(stream);
        }
        private void SetCookie()
        {
            var newCookie = new System.Net.Cookie("key", _authorizationKey)
            {
                Domain = _client.BaseAddress.Host,
                Secure = true
            };

            // The cookie is marked Secure, so the handler attaches it only to HTTPS requests to
            // the base address host.
            _clientHandler.CookieContainer.Add(newCookie);
        }
        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
    }
}
