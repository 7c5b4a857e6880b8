/*
 * Downloads one URL into a local file through successive HTTP range requests, resuming from
 * whatever the file already holds. StartDownload first asks the server for the total length. It
 * then loops: each pass sizes the next fragment from how long the previous one took, fetches it
 * with Read, reports progress and appends the bytes. Read advances Position and TotalBytesRead
 * together. Progress, per-fragment errors and completion are raised as events that carry the three
 * argument classes, and the shared Data.PAUSE flag stops the loop between fragments.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;

namespace Launcher {

    public class DownloadProgressChangedArgs {
        protected string filename;

        public string FileName => filename;

        protected uint progress_percentage;

        public uint ProgressPercentage => progress_percentage;

        protected uint bytes_read;

        public uint BytesRead => bytes_read;

        public DownloadProgressChangedArgs(string Filename, uint Progress_percentage, uint Bytes_read) {
            filename = Filename;
            progress_percentage = Progress_percentage;
            bytes_read = Bytes_read;
        }
    }

    public class DownloadFileCompletedArgs{
        protected string filename;

        public string FileName => filename;

        public DownloadFileCompletedArgs(string Filename) => filename = Filename;
    }

    public class DownloadFileErrorArgs{
        protected string filename;

        public string FileName => filename;

        protected Exception e;

        public Exception Error => e;

        public DownloadFileErrorArgs(string Filename, Exception error)
        {
            filename = Filename;
            e = error;
        }
    }

    class IxlelinFileDownloader {

        public delegate void DownloadProgressChangedHandler(object sender, DownloadProgressChangedArgs e);
        public delegate void DownloadFileCompletedHandler(object sender, DownloadFileCompletedArgs e);
        public delegate void DownloadFileErrorHandler(object sender, DownloadFileErrorArgs e);

        readonly string url, filename;
        long position;
        DateTime startTime;
        /// <summary>
        /// Upper bound for a fragment before CalcAndSetChunkSize multiplies it by ten; it is set
        /// from webConfigSetting once the length is known.
        /// </summary>
        long maxRequestLength;

        public event DownloadProgressChangedHandler ProgressChanged;
        public event DownloadFileCompletedHandler FileCompleted;
        public event DownloadFileErrorHandler FileError;

        public long TotalBytesRead { get; private set; }

        public long Length { get; private set; }

        public long Position {
            get => position;
            set {
                // A negative offset would give an invalid byte range, so it is rejected with
                // ArgumentException.
                if (value < 0) { throw new ArgumentException(); }
                position = value;
            }
        }

        private long fragment_size = 16 * 1024; //fragment in bytes, initial value
        readonly int preferredTransferDuration = 1500; // 1500 milliseconds preferred duration
        readonly long webConfigSetting = 2147483648; // 2048 in web.config; max - 2147483647

        public IxlelinFileDownloader(string URL, string Filename) {
            url = URL;
            filename = Filename;
        }

        /// <summary>
        /// Выполнение загрузки с учётом прерывания
        /// </summary>
        public void StartDownload() {
            bool isFirstFragment = true;
            try {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.Timeout = 30000;
                request.KeepAlive = true;
                using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Length = response.ContentLength;
                // With webConfigSetting at 2147483648 this is 2147481600, far above the 100 MiB
                // cap applied later.
                maxRequestLength = Math.Max(1, webConfigSetting - 2048);
                response.Close();
            }
            catch (Exception e){
                Log.WriteLog(e.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", "При отправке запроса произошла ошибка.\r\n\r\n" + e.Message, true);
                else
                    MessageDialog.Display("Error", "An error occurred while sending the request.\r\n\r\n" + e.Message, true);
                // If the length can't be fetched, no event is raised and no file is opened.
                return;
            }
            try {
                int requestedBytes; int bytes_read;
                byte[] arrBuf;
                // Append mode keeps earlier partial data. Its length becomes both the byte count
                // and the offset of the next range, so an interrupted download resumes where it
                // stopped.
                using var fileStream = new FileStream(filename, FileMode.Append);
                TotalBytesRead = fileStream.Length;
                Position = fileStream.Length; //appending to file
                // If the response gives a length of -1 because it has no Content-Length, the loop
                // never runs, and completion is still signalled unless paused.
                while (TotalBytesRead < Length && !Data.PAUSE) {
                    // The first fragment keeps the initial 16 KiB because there is no timing yet;
                    // each later one is resized from the previous fragment's duration.
                    if (isFirstFragment == true) {
                        startTime = DateTime.Now;
                        isFirstFragment = false;
                    } else {
                        CalcAndSetChunkSize();
                        startTime = DateTime.Now;
                    }
                    Data.PROCESS_LOAD_CLIENT = true;
                    try {
                        arrBuf = new byte[fragment_size];
                        // The last fragment asks only for the bytes still missing: with 5000 left
                        // and a 16384-byte fragment it requests 5000.
                        requestedBytes = ((TotalBytesRead + fragment_size) < Length) ? (int)fragment_size : (int)(Length - TotalBytesRead);
                        bytes_read = Read(arrBuf, requestedBytes);
                        OnProgressChanged((uint)bytes_read);
                        fileStream.Write(arrBuf, 0, bytes_read);
                    }
                    catch(Exception e){
                        // A failed fragment is reported but the loop goes on from the same
                        // position, so that fragment is requested again on the next pass.
                        OnFileError(e);
                    }
                    Data.PROCESS_LOAD_CLIENT = false;
                    if (Data.PAUSE)
                        MainWindow.MW.ProcessTxt(Data.LOAD_CLIENT_INFO);
                }
                fileStream.Close();
            }
            catch (Exception e) {
                Log.WriteLog(e.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", e.Message, true);
                else
                    MessageDialog.Display("Error", e.Message, true);
            }
            // Completion fires whenever the loop ends without a pause, even after fragment errors.
            if (Data.PAUSE == false)
                OnDownloadComplete();
        }

        private void CalcAndSetChunkSize() {
            double elapsedTime = DateTime.Now.Subtract(startTime).TotalMilliseconds;
            // Aims for a fragment that would take about 1500 ms at the last rate. For example,
            // 16384 bytes in 500 ms gives 49152; that is clamped to at least 4096 and at most
            // maxRequestLength, then multiplied by ten to 491520. The 100 MiB ceiling below bounds
            // the result.
            double nextSize = fragment_size / elapsedTime * preferredTransferDuration;
            fragment_size = (long)(Math.Min(maxRequestLength, Math.Max(4096, nextSize)))*10;
            if (fragment_size > 1024*1024*100)
                fragment_size = 1024*1024*100;
        }
        private int Read(byte[] buffer, int count){
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            request.Timeout = 30000;
            request.KeepAlive = true;
            // Arguments for a Range header covering bytes from position to position+count.
            object[] p = new object[] { "bytes", position.ToString(), (position + count).ToString() };
            var info = typeof(HttpWebRequest);
            var methods = info.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
            // Finds the first non-public instance method named AddRange on HttpWebRequest and
            // calls it with the range unit and both bounds as strings.
            int m = 0;
            for (; m < methods.Length; m++)
                if (methods[m].Name == "AddRange") break;
            methods[m].Invoke(request, p);
                                
            using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            int bytesReceived = 0; 
            int position_buffer = 0; int stream_reading;
            using (Stream stream = response.GetResponseStream()) {
                // Reads until the stream ends, filling the buffer from its start and lowering
                // count by what arrived; once count reaches zero, Read returns 0 and the loop
                // stops.
                while ((stream_reading = stream.Read(buffer, position_buffer, count)) > 0) {
                    bytesReceived += stream_reading;
                    position_buffer += stream_reading;
                    count -= stream_reading;
                }
                stream.Close();
            }
            response.Close();
            // Both counters move by the bytes actually received, which sets the offset of the next
            // range request.
            TotalBytesRead += bytesReceived;
            Position += bytesReceived;
            return bytesReceived;
        }
        protected void OnProgressChanged(uint bytes_read){
            if (ProgressChanged != null) {
                // Percentage of the total received, truncated: 512 of 2048 bytes gives 25.
                var progress = (uint)(((float)TotalBytesRead / Length) * 100d);
                ProgressChanged(this, new DownloadProgressChangedArgs(filename, progress, bytes_read));
            }
        }
        /// <summary>
        /// Both methods raise their events without a null check, so FileCompleted and FileError
        /// need a subscriber before StartDownload runs.
        /// </summary>
        protected void OnDownloadComplete() => FileCompleted(this, new DownloadFileCompletedArgs(filename));
        protected void OnFileError(Exception e) => FileError(this, new DownloadFileErrorArgs(filename, e));
    }
}
