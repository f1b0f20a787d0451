using DorsaLor.Common;
using DorsaLor.Util;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DorsaLor.Model
{
    /// <summary>
    /// Sign-in state, the current competition, and the requests to the event server.
    /// </summary>
    public class Globe
    {
        public static bool IsLoginSuccess = false;

        public static string CompitionID;

        // Part of the server's answer when an upload package held no valid record.
        public const string NoValidRecord = "NoValidRecord";
        // What GetHttpResponse answers when a request fails.
        public const string ServerResponseError = "ServerResponseError";
        // Upload status after the server has taken a package, and after it kept nothing of it.
        public const string UploadStatusSent = "1";
        public const string UploadStatusNoValidRecord = "2";

        public static string ServerUrl
        {
            get { return ConfigUtil.ReadAppConfig("ServerUrl").TrimEnd('/'); }
        }

        /// <summary>
        /// The upload address; the packages are appended to it.
        /// </summary>
        public static string GetUploadUrl()
        {
            return ServerUrl + "/api/cardwritelog/uploaddatapackages?data=";
        }

        /// <summary>
        /// GETs the address and reads the answer in the given encoding; a failed request is logged
        /// and answers ServerResponseError.
        /// </summary>
        public static string GetHttpResponse(string url, Encoding encoding)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 10000;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
                return ServerResponseError;
            }
        }
    }
}
