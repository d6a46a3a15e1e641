/*
 * Sends blocking HTTP requests to the configured API with a bearer token and reads the JSON
 * replies through data-contract serializers. One shared client is used, so each method sets the
 * Authorization header on it before its request. Any non-success status ends in an exception from
 * EnsureSuccessStatusCode, which callers such as TryAuthorize and Export catch.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using galreRia.Civil3D.GalreRiaApi.Models;

namespace galreRia.Civil3D.GalreRiaApi
{
    public static class GalreRiaApiClient
    {
        private static readonly HttpClient _client = new HttpClient();

        private static readonly DataContractJsonSerializer _userSerializer = new DataContractJsonSerializer(typeof(UserModel));
        private static readonly DataContractJsonSerializer _dataSourceListSerializer = new DataContractJsonSerializer(typeof(DataSourcesListModel));
        private static readonly DataContractJsonSerializer _httpErrorSerializer = new DataContractJsonSerializer(typeof(HttpError));

        public static UserModel GetUser(string accessToken)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // Blocks the calling thread until the reply arrives; the body is parsed only after the
            // status check passes.
            var requestResult = _client.GetAsync(State.ApiUrl + "/api/civil/user").GetAwaiter().GetResult();
            requestResult.EnsureSuccessStatusCode();

            return _userSerializer.ReadObject(requestResult.Content.ReadAsStreamAsync().GetAwaiter().GetResult()) as UserModel;
        }

        public static DataSourcesListModel GetSources(string accessToken)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var requestResult = _client.GetAsync(State.ApiUrl + "/api/civil/sources").GetAwaiter().GetResult();
            requestResult.EnsureSuccessStatusCode();

            return _dataSourceListSerializer.ReadObject(requestResult.Content.ReadAsStreamAsync().GetAwaiter().GetResult()) as DataSourcesListModel;
        }

        /// <summary>
        /// Posts the zip as multipart form data together with the session's export settings.
        /// </summary>
        public static void ExportModel(string accessToken, string filePath, string dataSourceSlug, string modelName)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            using (MultipartFormDataContent form = new MultipartFormDataContent())
            using (var stream = File.OpenRead(filePath))
            {
                var file = new StreamContent(stream);
                file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // The file part is always named model.zip, whatever the temp file is called.
                form.Add(file, "file", "model.zip");

                form.Add(new StringContent(dataSourceSlug), name: "sourceSlug");
                form.Add(new StringContent(modelName), name: "modelName");
                // Without an EPSG code, which Export allows only for a local coordinate system,
                // 4326 is sent.
                form.Add(new StringContent(State.Session.Epsg.GetValueOrDefault(4326).ToString()), name: "crs");
                form.Add(new StringContent(((int)State.Session.SelectedVerticalDatum).ToString()), name: "datum");
                // bool.ToString sends True or False.
                form.Add(new StringContent(State.Session.IsLocalCrs.ToString()), name: "isLocalCrs");


                // Solids are sent as a native BIM source, and every other type as native GIS.
                form.Add(State.Session.SelectedType == Type.Solids
                    ? new StringContent(((int)DataSourceType.NativeBim).ToString())
                    : new StringContent(((int)DataSourceType.NativeGis).ToString()), name: "dataSourceType");

                var scope = State.Session.SelectedEntityScope;
                form.Add(new StringContent(((int)scope).ToString()), name: "scope");
                // Company scope sends no team slug.
                if (scope != EntityScope.CompanyScope)
                {
                    form.Add(new StringContent(State.Session.SelectedTeam?.Slug), name: "teamSlug");
                }

                var result = _client.PostAsync(State.ApiUrl + "/api/civil/sources", form).GetAwaiter().GetResult();
                if (!result.IsSuccessStatusCode)
                {
                    // The server's error message is stored in the session before
                    // EnsureSuccessStatusCode throws; an error body that is not valid JSON makes
                    // ReadObject throw instead.
                    var error = _httpErrorSerializer.ReadObject(result.Content.ReadAsStreamAsync().GetAwaiter().GetResult()) as HttpError;
                    State.Session.ErrorMessage = error?.Message ?? string.Empty;
                }
                result.EnsureSuccessStatusCode();
            }
        }
    }
}
