using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace galreRia.Tests
{
    [CollectionDefinition("Civil3D")]
    public class Civil3DCollection : ICollectionFixture<ApiServer>
    {
    }

    [CollectionDefinition("Navisworks")]
    public class NavisworksCollection : ICollectionFixture<ApiServer>
    {
    }

    [CollectionDefinition("Revit")]
    public class RevitCollection : ICollectionFixture<ApiServer>
    {
    }

    /// <summary>
    /// Starts the stand-in API server for one part's tests, on a free 127.0.0.1 port, with its
    /// uploads in a new temp folder, reads back what it stores and stops it after them.
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        public const string CompanyToken = "company-token";
        public const string TeamToken = "team-token";

        public readonly string Url;
        private readonly string _uploads = Path.Combine(Path.GetTempPath(), "galreRia-uploads-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;
        private static readonly HttpClient Client = new HttpClient();

        public ApiServer()
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
            // the server process can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";

            // The server dll's path comes from an AssemblyMetadata attribute with key ApiServer on
            // the test assembly. Single throws unless exactly one such attribute exists.
            var dll = typeof(ApiServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ApiServer").Value;
            _server = Process.Start(new ProcessStartInfo("dotnet",
                $"\"{dll}\" --urls {Url} --Uploads \"{_uploads}\" --Logging:LogLevel:Default=Warning") { UseShellExecute = false });

            // Polls up to 300 times, 100 ms apart, about 30 seconds in all. Any HTTP reply ends
            // the wait, even an error status, because GetAsync does not throw on a status. Only a
            // failed request, such as a refused connection, is caught and retried.
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    Client.GetAsync(Url + "/api/civil/user").GetAwaiter().GetResult();
                    return;
                }
                catch (HttpRequestException)
                {
                    Thread.Sleep(100);
                }
            }

            throw new InvalidOperationException("The stand-in API server did not start.");
        }

        public void Dispose()
        {
            // The process is killed and awaited before the upload folder it wrote to is deleted.
            // The folder exists only if the server created it.
            _server.Kill();
            _server.WaitForExit();
            if (Directory.Exists(_uploads)) Directory.Delete(_uploads, true);
        }

        /// <summary>The sources the server lists for the token's company, scope included.</summary>
        public ListedSource[] Sources(string part, string token)
        {
            // A non-success reply, such as a refused token, throws from EnsureSuccessStatusCode
            // instead of returning an empty list.
            var request = new HttpRequestMessage(HttpMethod.Get, $"{Url}/api/{part}/sources");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = Client.SendAsync(request).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            // DataContractJsonSerializer matches JSON keys to member names exactly, so the reply's
            // array has to sit under the key Slugs.
            var list = (SourceList)new DataContractJsonSerializer(typeof(SourceList)).ReadObject(response.Content.ReadAsStreamAsync().GetAwaiter().GetResult());
            return list.Slugs;
        }

        /// <summary>The lines of the one model file inside the zip last uploaded to the source.</summary>
        public string[] UploadedModel(string slug, out string modelName)
        {
            // Uploads are kept as uploads/acme/<slug>/model.zip, so only sources of the acme
            // company can be read here. Single throws unless the zip holds exactly one entry.
            using (var zip = ZipFile.OpenRead(Path.Combine(_uploads, "acme", slug, "model.zip")))
            using (var reader = new StreamReader(zip.Entries.Single().Open()))
            {
                modelName = zip.Entries.Single().Name;
                // Splitting on both \n and \r with empty entries removed gives the same lines for
                // LF and CRLF endings. An empty model file gives an empty array.
                return reader.ReadToEnd().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [DataContract]
        public class SourceList
        {
            [DataMember] public ListedSource[] Slugs { get; set; }
        }

        [DataContract]
        public class ListedSource
        {
            [DataMember] public string Slug { get; set; }
            /// <summary>
            /// Nullable, so a null Crs in the reply deserializes as null instead of failing.
            /// </summary>
            [DataMember] public int? Crs { get; set; }
            [DataMember] public int Datum { get; set; }
            [DataMember] public bool IsLocalCrs { get; set; }
            [DataMember] public int DataSourceType { get; set; }
            [DataMember] public int Scope { get; set; }
            [DataMember] public string TeamSlug { get; set; }
        }
    }
}
