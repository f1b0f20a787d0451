/*
 * Builds each request on Globe.ServerUrl, fetches it as UTF-8 through Globe.GetHttpResponse and
 * turns the JSON into the asked type with JavaScriptSerializer. ValidateUser and getNewVersionUrl
 * catch every failure and answer a message or an empty string, while getCmptList and getCpList let
 * exceptions reach their callers.
 */
using DorsaLor.Common;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;

namespace DorsaLor.Model
{
    /// <summary>
    /// Asks the event server and reads its JSON answers.
    /// </summary>
    public class JsonToObject
    {
        /// <summary>
        /// A failed request answers Globe.ServerResponseError, which is not JSON, so Deserialize
        /// throws and the caller's catch, if it has one, handles it.
        /// </summary>
        private static T Get<T>(string pathAndQuery)
        {
            string json = Globe.GetHttpResponse(Globe.ServerUrl + pathAndQuery, Encoding.UTF8);
            return new JavaScriptSerializer().Deserialize<T>(json);
        }

        /// <summary>
        /// "" when the server accepts the pair, otherwise the message to show.
        /// </summary>
        public static string ValidateUser(string user, string password)
        {
            try
            {
                Dictionary<string, object> answer = Get<Dictionary<string, object>>(string.Format("/api/user/login?userid={0}&password={1}",
                    Uri.EscapeDataString(user ?? ""), Uri.EscapeDataString(password ?? "")));
                // Success must arrive as a boxed true; a false, a string "true" or a missing value
                // all count as a refusal, and a missing key throws into the catch below.
                if (true.Equals(answer["Success"]))
                {
                    return "";
                }
                // A Message that is null, empty or not a string falls back to the generic login
                // failure text.
                return string.IsNullOrEmpty(answer["Message"] as string) ? "登录失败/Login Failed" : answer["Message"].ToString();
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
                return "服务器无法连接/Server can not be reached";
            }
        }

        /// <summary>
        /// The address of the version the server offers, "" when it can't say.
        /// </summary>
        public static string getNewVersionUrl()
        {
            try
            {
                // A missing Url key throws and ends as "" through the catch; a Url that is not a
                // string also gives "".
                string url = Get<Dictionary<string, object>>("/api/version")["Url"] as string ?? "";
                LoggerUtil.WriteLine("New version url:" + url);
                return url;
            }
            catch (Exception ex)
            {
                LoggerUtil.WriteErrorWithLog(ex);
                return "";
            }
        }

        public static List<CmptInfo> getCmptList()
        {
            // No catch here: a failed request reaches the caller as an exception.
            return Get<List<CmptInfo>>("/api/competition/list");
        }

        public static List<CpInfo> getCpList(string cmptId)
        {
            // A null ID is sent as an empty cmptid value.
            return Get<List<CpInfo>>("/api/competition/cplist?cmptid=" + Uri.EscapeDataString(cmptId ?? ""));
        }
    }
}
