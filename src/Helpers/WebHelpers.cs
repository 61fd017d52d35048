using System;
using System.Net;
using System.Net.Http;

namespace Shared.Helpers
{
    public class TimedWebClient : WebClient
    {
        public int Timeout { get; set; }

        public TimedWebClient(int timeout)
        {
            Timeout = timeout;
        }

        /// <summary>
        /// Applies Timeout in milliseconds to each request the client creates, since WebClient
        /// itself exposes no timeout.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            // Get the WebRequest using the base implementation  
            var lWebRequest = base.GetWebRequest(address);

            // If we have it  
            if (lWebRequest != null)
            {
                // Then set the timeout  
                lWebRequest.Timeout = Timeout;
            }

            // Return web request  
            return lWebRequest;
        }
    }

    public static class WebHelpers
    {
        public static bool DownloadFile(string url, string path, int timeout = 10000)
        {
            using var client = new TimedWebClient(timeout);

            // A failure is logged with its message, not thrown, and returns false.
            try
            {
                client.DownloadFile(url, path);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Write(ELogLevel.Error, "Unable to download {0}: {1}", url, ex.Message);
                return false;
            }
        }
    }

}
