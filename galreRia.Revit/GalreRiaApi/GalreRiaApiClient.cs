/*
 * Makes blocking calls to the galreRia web API at State.ApiUrl over one shared HttpClient: reading
 * the signed-in user, listing data sources, and uploading a zipped model. Each method sets the
 * bearer header on the shared client's defaults before its request, so the token from the latest
 * call also applies to later requests. JSON responses are read with DataContractJsonSerializer
 * into the Models types. Non-success statuses surface as HttpRequestException from
 * EnsureSuccessStatusCode.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using galreRia.Revit.GalreRiaApi.Models;
using File = System.IO.File;

namespace galreRia.Revit.GalreRiaApi
{
    public static class GalreRiaApiClient
    {
        private static readonly HttpClient _client = new HttpClient();

        private static readonly DataContractJsonSerializer _userSerializer =
            new DataContractJsonSerializer(typeof(UserModel));

        private static readonly DataContractJsonSerializer _dataSourceListSerializer =
            new DataContractJsonSerializer(typeof(DataSourcesListModel));

        private static readonly DataContractJsonSerializer _httpErrorSerializer =
            new DataContractJsonSerializer(typeof(HttpError));

        public static UserModel GetUser(string accessToken)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // Blocks the calling thread until the response arrives; GetAwaiter().GetResult()
            // rethrows the original exception rather than an AggregateException.
            var response = _client.GetAsync($"{State.ApiUrl}/api/revit/user").GetAwaiter().GetResult();

            response.EnsureSuccessStatusCode();

            return _userSerializer.ReadObject(response.Content.ReadAsStreamAsync().GetAwaiter().GetResult()) as UserModel;
        }

        public static DataSourcesListModel GetSources(string accessToken)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = _client.GetAsync($"{State.ApiUrl}/api/revit/sources").GetAwaiter().GetResult();

            response.EnsureSuccessStatusCode();

            return _dataSourceListSerializer.ReadObject(response.Content.ReadAsStreamAsync().GetAwaiter().GetResult()) as DataSourcesListModel;
        }

        public static void ExportModel(string accessToken, string filePath, string dataSourceSlug, string modelName)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // The zip at filePath is sent as the "file" part, always named model.zip. Text fields
            // come from the session: slug, model name, CRS (4326 when Epsg is null), datum and
            // scope as integers, and the local-CRS flag as "True" or "False". teamSlug is sent
            // only for scopes other than CompanyScope.
            using (var formDataContent = new MultipartFormDataContent())
            {
                // The file stream stays open until after the POST, because the content is read
                // while the request is sent.
                using (var stream = File.OpenRead(filePath))
                {
                    var fileContent = new StreamContent(stream);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    formDataContent.Add(fileContent, "file", "model.zip");

                    formDataContent.Add(new StringContent(dataSourceSlug), "sourceSlug");
                    formDataContent.Add(new StringContent(modelName), "modelName");

                    formDataContent.Add(new StringContent((State.Session.Epsg ?? 4326).ToString()), "crs");
                    formDataContent.Add(new StringContent(((int)State.Session.SelectedVerticalDatum).ToString()), "datum");
                    formDataContent.Add(new StringContent(State.Session.IsLocalCrs.ToString()), "isLocalCrs");

                    var visibility = State.Session.SelectedEntityScope;
                    formDataContent.Add(new StringContent(((int)visibility).ToString()), "scope");

                    if (visibility != EntityScope.CompanyScope)
                    {
                        formDataContent.Add(new StringContent(State.Session.SelectedTeam?.Slug), "teamSlug");
                    }
                    
                    var response = _client.PostAsync($"{State.ApiUrl}/api/revit/sources", formDataContent).GetAwaiter().GetResult();

                    // On failure, the server's JSON error message is stored in the session's
                    // ErrorMessage before EnsureSuccessStatusCode throws. The caller therefore
                    // gets the exception, and the text stays in the session.
                    if (!response.IsSuccessStatusCode)
                    {
                        var error = _httpErrorSerializer.ReadObject(response.Content.ReadAsStreamAsync()
                            .GetAwaiter().GetResult()) as HttpError;

                        State.Session.ErrorMessage = error?.Message ?? string.Empty;
                    }

                    response.EnsureSuccessStatusCode();
                }
            }
        }
    }
}
