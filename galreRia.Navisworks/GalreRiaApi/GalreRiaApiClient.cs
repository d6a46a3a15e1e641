/*
 * Makes blocking HTTP calls to the configured ApiUrl over one shared HttpClient. Before each
 * request, the client sets its bearer token on the shared default headers. GetUser and GetSources
 * read JSON replies with data contract serializers, and ExportModel posts the zip together with
 * the session's export settings as multipart form data. A non-success status throws from
 * EnsureSuccessStatusCode, and the callers in Core catch it.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using galreRia.Navisworks.GalreRiaApi.Models;

namespace galreRia.Navisworks.GalreRiaApi
{
    public static class GalreRiaApiClient
    {
        /// <summary>
        /// One instance serves all calls, so the Authorization header set by the last call stays in
        /// place for the next one.
        /// </summary>
        private static readonly HttpClient _client = new ();
        private static readonly DataContractJsonSerializer _userSerializer = new (typeof(UserModel));
        private static readonly DataContractJsonSerializer _dataSourceListSerializer = new (typeof(DataSourcesListModel));
        private static readonly DataContractJsonSerializer _httpErrorSerializer = new (typeof(HttpError));

        public static UserModel GetUser(string accessToken)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = _client.GetAsync($"{State.ApiUrl}/api/navisworks/user").GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            return _userSerializer.ReadObject(response.Content.ReadAsStreamAsync().GetAwaiter().GetResult()) as UserModel;
        }

        public static DataSourcesListModel GetSources(string accessToken)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = _client.GetAsync($"{State.ApiUrl}/api/navisworks/sources").GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            return _dataSourceListSerializer.ReadObject(response.Content.ReadAsStreamAsync().GetAwaiter().GetResult()) as DataSourcesListModel;
        }

        public static void ExportModel(string accessToken, string filePath, string dataSourceSlug, string modelName)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            using var content = new MultipartFormDataContent();
            using var fileStream = File.OpenRead(filePath);
            var fileContent = new StreamContent(fileStream);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            // The part is always named "model.zip", whatever the temp file's name is. The model's
            // own name travels in the modelName field.
            content.Add(fileContent, "file", "model.zip");
            content.Add(new StringContent(dataSourceSlug), "sourceSlug");
            content.Add(new StringContent(modelName), "modelName");
            // With a local CRS, SessionViewModel clears Epsg, so 4326 is sent instead and
            // isLocalCrs is sent alongside it as "True" or "False".
            content.Add(new StringContent(State.Session.Epsg.GetValueOrDefault(4326).ToString()), "crs");
            // Enums are sent as their integer values, so reordering or renumbering VerticalDatum
            // or EntityScope changes what the server receives.
            content.Add(new StringContent(((int)State.Session.SelectedVerticalDatum).ToString()), "datum");
            content.Add(new StringContent(State.Session.IsLocalCrs.ToString()), "isLocalCrs");

            var entityScope = State.Session.SelectedEntityScope;
            content.Add(new StringContent(((int)entityScope).ToString()), "scope");

            if (entityScope != EntityScope.CompanyScope)
            {
                // Core.Export already refuses a non-company scope with no team, so a slug is
                // expected here.
                content.Add(new StringContent(State.Session.SelectedTeam?.Slug), "teamSlug");
            }

            var response = _client.PostAsync($"{State.ApiUrl}/api/navisworks/sources", content).GetAwaiter().GetResult();

            // The error body is read into Session.ErrorMessage before EnsureSuccessStatusCode
            // throws, so the message is already set when Export returns Failed. A body that is not
            // JSON of this shape makes ReadObject throw instead.
            if (!response.IsSuccessStatusCode)
            {
                var error = _httpErrorSerializer.ReadObject(response.Content.ReadAsStreamAsync().GetAwaiter().GetResult()) as HttpError;
                State.Session.ErrorMessage = error?.Message ?? string.Empty;
            }
            response.EnsureSuccessStatusCode();
        }
    }
}
