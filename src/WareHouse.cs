/*
 * Checks whether a URL exists by sending a HEAD request with a 20-second timeout, reporting true
 * only for a 200 OK reply.
 */
using System;
using System.Net;

namespace Launcher
{
    internal class WareHouse
    {
        public static bool FileExists(string uriString)
        {
            bool status = false;
            WebRequest wReq = WebRequest.Create(new Uri(uriString));
            wReq.Timeout = 20000;
            wReq.Method = "HEAD";
            wReq.Headers.Add("Accept-Language: en-us,en;q=0.5");
            wReq.Headers.Add("Accept-Encoding: gzip,deflate");
            wReq.Headers.Add("Accept-Charset: ISO-8859-1,utf-8;q=0.7,*;q=0.7");
            wReq.Headers.Add("Keep-Alive: 300");

            HttpWebResponse wRes = null;
            try
            {
                wRes = (HttpWebResponse)wReq.GetResponse();
                if (wRes.StatusCode == HttpStatusCode.OK)
                {
                    status = true;
                }
            }
            catch (WebException err)
            {
                // Error statuses, timeouts and connection failures raise WebException, which is
                // logged and leaves the result false; the response is closed in finally.
                Log.WriteLog(err.ToString());
            }
            finally
            {
                if (wRes != null)
                    wRes.Close();
            }
            return status;
        }
    }
}
