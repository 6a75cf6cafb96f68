/*
 * Downloads a page as a string. It retries after one-second pauses and throws once MaxTryCount
 * (100) attempts have failed.
 */
namespace Toolkit.Utility {
    using System;
    using System.Net;
    using System.Threading;

    using Toolkit.Logging;

    public class WebPageUtils {
        const int MaxTryCount = 100;
        public static string GetWebPageContent(string url) {
            WebClient client = new WebClient();
            var tryCount = 0;
            while (tryCount < MaxTryCount) {
                try {
                    var result = client.DownloadString(url);
                    // A result shorter than 40 characters is fetched once more, and that second
                    // result is returned whatever its length; an exception there counts as a
                    // failed try.
                    if (result.Length < 40) {
                        result = client.DownloadString(url);
                    }
                    return result;
                } catch (Exception ex) {
                    tryCount++;
                    Thread.Sleep(1 * 1000);
                    Logger.Error(ex, "Failed to get the web content from " + url);
                }
            }
            throw new Exception("...");
        }
    }
}
