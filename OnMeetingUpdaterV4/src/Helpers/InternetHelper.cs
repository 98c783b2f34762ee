/*
 * Posts form values to the update server with the current language added and returns the response
 * body decoded as UTF-8. Any failure is logged and yields an empty string, which the download
 * methods treat as a missing link.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using OnMeetingHelpers;

namespace OnMeetingUpdaterV4.Helpers
{
    public class InternetHelper : OnMeetingHelpers.InternetHelper
    {
        public static string SendPostRequest(string url, NameValueCollection postData)
        {
            try
            {
                // A URL without an http or https scheme, checked ignoring case, is treated as a
                // path on UrlUpdate, e.g. /LinkDownload/X becomes UrlUpdate + /LinkDownload/X.
                var lowerUrl = url.ToLower().Trim();
                if (!lowerUrl.StartsWith("http://") && !lowerUrl.StartsWith("https://"))
                {
                    url = Program.UrlUpdate + url;
                }

                if (postData == null)
                {
                    postData = new NameValueCollection();
                }

                // With no code set, en-US is stored on Program as well as sent; Add appends, so a
                // languageCode already in the caller's collection would carry two values.
                if (string.IsNullOrEmpty(Program.LanguageCode))
                {
                    Program.LanguageCode = "en-US";
                }

                postData.Add("languageCode", Program.LanguageCode);

                using (var webClient = new WebClient())
                {
                    var proxyDomain = SettingManager.Get("ProxyDomain");
                    if (!string.IsNullOrEmpty(proxyDomain))
                    {
                        var netCredential = new NetworkCredential
                        {
                            UserName = SettingManager.Get("ProxyUsername"),
                            Password = SettingManager.Get("ProxyPassword"),
                            Domain = proxyDomain
                        };
                        webClient.Proxy = new WebProxy() { Credentials = netCredential };
                    }

                    return Encoding.UTF8.GetString(webClient.UploadValues(url, postData));
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog(e);
                return string.Empty;
            }
        }
    }
}
