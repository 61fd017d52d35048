/*
 * Tests WebHelpers.DownloadFile against a local HttpListener that answers one request. A found URL
 * must write the exact bytes, and a 404 must log an error and leave no file. Each test object gets
 * its own listener on a free port and its own temp file path, both released in Dispose.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Shared.Helpers;
using Xunit;

namespace Shared.Tests
{
    public class WebHelpersTests : IDisposable
    {
        private static readonly byte[] Content = { 1, 2, 3, 4, 5 };
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_Url;
        private readonly string m_File = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Serves one request on 127.0.0.1: the content at /file, and 404 elsewhere.
        /// </summary>
        public WebHelpersTests()
        {
            // Port 0 lets the OS choose a free port. The port number is read, then released for
            // HttpListener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            m_Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            m_Listener.Prefixes.Add(m_Url);
            m_Listener.Start();
            // BeginGetContext is called only once, so the listener answers a single request, which
            // is all each test makes.
            m_Listener.BeginGetContext(result =>
            {
                var context = m_Listener.EndGetContext(result);
                if (context.Request.Url.AbsolutePath == "/file")
                    context.Response.OutputStream.Write(Content, 0, Content.Length);
                else
                    context.Response.StatusCode = 404;
                // Closing the response ends the reply. Without it, the download would keep
                // waiting.
                context.Response.Close();
            }, null);
        }

        public void Dispose()
        {
            m_Listener.Close();
            // File.Delete does nothing when the file is missing, so the not-found test cleans up
            // here without error.
            File.Delete(m_File);
        }

        [Fact]
        public void DownloadFile_WritesTheBytes()
        {
            WebHelpers.DownloadFile(m_Url + "file", m_File);

            Assert.Equal(Content, File.ReadAllBytes(m_File));
        }

        [Fact]
        public void DownloadFile_NotFound_LogsAnErrorAndLeavesNoFile()
        {
            string log = Log.Capture(() => WebHelpers.DownloadFile(m_Url + "missing", m_File));

            Assert.Contains("[Error]", log);
            Assert.False(File.Exists(m_File));
        }
    }
}
