/*
 * Downloads a URL to a file and reports progress through two events. StartDownload requests only
 * the headers up front so the body can be streamed, then copies the body in 8 KB chunks into the
 * destination file, which is created or overwritten. ProgressChanged fires every 100 reads and
 * once more at the end of the stream; ProgressCompleted fires after the file is closed. A
 * non-success status throws from EnsureSuccessStatusCode before the file is opened. The HttpClient
 * is kept until Dispose is called.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace VallaLia.Helpers
{
    public class HttpClientHelper : IDisposable
    {
        public delegate void ProgressChangedHandler(long totalFileSize,  long totalBytesDownloaded, double progressPercentage);
        public delegate void ProgressCompletedHandler(long totalFileSize, long totalBytesDownloaded);

        private readonly string _downloadUrl;
        private readonly string _destinationFilePath;
        private HttpClient _httpClient;

        public event ProgressChangedHandler ProgressChanged;
        public event ProgressCompletedHandler ProgressCompleted;

        public HttpClientHelper(string downloadUrl, string destinationFilePath)
        {
            _downloadUrl = downloadUrl;
            _destinationFilePath = destinationFilePath;
            // The client carries a 30-second timeout for requests made through it.
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        }

        public async Task StartDownload()
        {
            using (var response = await _httpClient.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead))
                await DownloadFileFromHttpResponseMessage(response);
            
        }

        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            var totalBytes = 0L;
            // Without a Content-Length header the total stays 0, and every progress event reports
            // 0 percent.
            if (response.Content.Headers.ContentLength != null)
                totalBytes = (long)response.Content.Headers.ContentLength;

            using (var contentStream = await response.Content.ReadAsStreamAsync())
                await ProcessContentStream(totalBytes, contentStream);
        }

        private async Task ProcessContentStream(long totalDownloadSize, Stream contentStream)
        {
            var totalBytesRead = 0L;
            long readCount = 0L;

            // The 8 KB buffer matches the file stream's buffer size, and the final true opens the
            // file for asynchronous I/O.
            var buffer = new byte[0x2000];
            var isMoreToRead = true;

            using (var fileStream = new FileStream(_destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 0x2000, true))
            {
                do
                {
                    var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                  
                    // At the end of the stream one last progress event is sent, so listeners see
                    // the full byte count even when the number of reads is not a multiple of 100.
                    // The continue then goes to the loop test, which stops the loop.
                    if (bytesRead == 0)
                    {
                        isMoreToRead = false;
     
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                        continue;
                    }
                  
                    await fileStream.WriteAsync(buffer, 0, bytesRead);

                    totalBytesRead += bytesRead;
                    readCount += 1;

                    // Each read returns at most 8,192 bytes, so these events are at most 819,200
                    // bytes apart.
                    if (readCount % 100 == 0)
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                }
                while (isMoreToRead);
            }
            TriggerProgressCompleted(totalDownloadSize, totalBytesRead);
        }

        private void TriggerProgressChanged(long totalDownloadSize, long totalBytesRead)
        {
            if (ProgressChanged == null)
                return;

            double progressPercentage = 0;
            // For example, 4,096 of 8,192 bytes gives 50, rounded to two decimals.
            if (totalDownloadSize > 0)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize * 100, 2);

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }

        private void TriggerProgressCompleted(long totalDownloadSize, long totalBytesRead)
        {
            if (ProgressCompleted == null)
                return;
            ProgressCompleted(totalDownloadSize, totalBytesRead);
        }
     

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
