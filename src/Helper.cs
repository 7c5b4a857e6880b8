/*
 * Retry helpers for deleting a file, deleting a folder tree and creating a folder, plus an HTTP
 * HEAD probe. The three retry helpers swallow each exception, wait 100 ms and try again, and
 * report the outcome as a bool instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Launcher
{
    public static class Helper
    {
        public static bool DeleteFile(string file_name, int try_count = 50)
        {
            // Because of the pre-decrement, the default 50 allows 49 attempts, or about five
            // seconds of waiting at most, and a try_count of 1 or less returns false without
            // trying. A file that is already absent counts as success.
            while (--try_count > 0) {
                if (!File.Exists(file_name)) {
                    return true;
                }

                try {
                    File.Delete(file_name);
                    return true;
                }
                catch {
                    Thread.Sleep(100);
                }
            }

            return false;
        }

        public static bool DeleteDir(string directory_name, int try_count = 50)
        {
            while (--try_count > 0) {
                if (!Directory.Exists(directory_name)) {
                    return true;
                }

                try {
                    // The delete is recursive, so the folder is removed together with all its
                    // contents.
                    Directory.Delete(directory_name, true);
                    return true;
                }
                catch {
                    Thread.Sleep(100);
                }
            }

            return false;
        }

        public static bool AddDir(string directory_name, int try_count = 50)
        {
            // An existing folder counts as success, just as the delete helpers count an absent
            // target as success.
            while (--try_count > 0) {
                if (Directory.Exists(directory_name)) {
                    return true;
                }

                try {
                    Directory.CreateDirectory(directory_name);
                    return true;
                }
                catch {
                    Thread.Sleep(100);
                }
            }

            return false;
        }

        public static bool FileExistsUrl(string uri)
        {
            bool file_exixts = false;
            // new Uri sits outside the try, so a malformed address throws to the caller. The
            // request uses HEAD, which fetches headers only, with a 20-second timeout.
            WebRequest request = WebRequest.Create(new Uri(uri));
            request.Timeout = 20000;
            request.Method = "HEAD";
            request.Headers.Add("Accept-Language: en-us,en;q=0.5");
            request.Headers.Add("Accept-Encoding: gzip,deflate");
            request.Headers.Add("Accept-Charset: ISO-8859-1,utf-8;q=0.7,*;q=0.7");
            request.Headers.Add("Keep-Alive: 300");

            HttpWebResponse response = null;

            try {
                response = (HttpWebResponse)request.GetResponse();

                // Only status 200 yields true. A 404, other error statuses, timeouts and
                // unreachable hosts all surface as WebException and leave the result false.
                if (response.StatusCode == HttpStatusCode.OK) {
                    file_exixts = true;
                }
            } catch (WebException) {
            } finally {
                if (response != null) {
                    response.Close();
                }
            }

            return file_exixts;
        }
    }
}
