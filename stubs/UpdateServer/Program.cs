// Stand-in for the update server, which can't be had here. Usage: UpdateServer.exe PORT FOLDER.
// Listens on 127.0.0.1:PORT, answers the updater's link requests with the URLs of App.zip and
// SDK.zip on this server, and sends those files from FOLDER; anything else is 404.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace UpdateServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var root = "http://127.0.0.1:" + args[0] + "/";
            var folder = args[1];
            var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            Console.WriteLine("Update server listening on " + root + ", serving " + Path.GetFullPath(folder));

            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                var route = request.HttpMethod + " " + request.Url.AbsolutePath;
                string languageCode = null;
                if (request.HttpMethod == "POST")
                {
                    using (var reader = new StreamReader(request.InputStream))
                        languageCode = HttpUtility.ParseQueryString(reader.ReadToEnd())["languageCode"];
                }
                Console.WriteLine(route + " languageCode=" + languageCode);

                byte[] body = null;
                if (route == "POST /LinkDownload/GetLinkDownloadForUpdateApp")
                    body = Encoding.UTF8.GetBytes(root + "Download/App.zip");
                else if (route == "POST /LinkDownload/GetLinkDownloadForUpdateSdk")
                    body = Encoding.UTF8.GetBytes(root + "Download/SDK.zip");
                else if (route == "GET /Download/App.zip" || route == "GET /Download/SDK.zip")
                {
                    var file = Path.Combine(folder, Path.GetFileName(request.Url.AbsolutePath));
                    if (File.Exists(file))
                        body = File.ReadAllBytes(file);
                }

                if (body == null)
                    context.Response.StatusCode = 404;
                else
                    context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
