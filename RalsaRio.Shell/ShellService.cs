/*
 * Static helpers for the shell: parsing a query string into a name/value collection, URL and HTML
 * encoding and decoding, and building JSON reply strings with code, msg and optional result
 * fields. When parsing with decoding on and no encoding given, each name and value is decoded
 * through MyUrlDeCode, which picks UTF-8 or gb2312 per string. The class also holds arrays of
 * target page names, with HideTarget mirrored into a list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace RalsaRio.Shell
{
    public class ShellService
    {
        public static string[] HomeTarget = {"" };
        /// <summary>
        /// 信息栏哪些页面隐藏
        /// </summary>
        public static string[] HideTarget ={
                                              "home",
                                              "homeinfo",
                                              "helplist",
                                              "caselist",
                                              "quizlist",
                                              "case",
                                              "help",
                                              "quiz",
                                              "helpcase",
                                              "quizcase",
                                              "helpask"
                                              ,"materiallist"
                                          };
        /// <summary>
        /// Static initializers run in textual order, so HideTarget is filled before this list
        /// copies it; later changes to the array do not reach the list.
        /// </summary>
        public static List<string> HideTargetList = new List<string>(HideTarget);

        /// <summary>
        /// queryString must not be null, since IndexOf is called on it first. Names compare
        /// case-insensitively, and setting an existing name through the indexer replaces its value,
        /// so the last duplicate wins.
        /// </summary>
        public static NameValueCollection GetQueryString(string queryString, Encoding encoding, bool isEncoded)
        {
            // Only one leading '?' is removed.
            if (queryString.IndexOf('?') == 0)
            {
                queryString = queryString.Remove(0, 1);
            }
            NameValueCollection collection = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(queryString))
            {
                int length = queryString.Length;
                // Each pass reads one pair; the inner loop leaves i on the '&' or at the end, and
                // the for loop's i++ steps past the '&'.
                for (int i = 0; i < length; i++)
                {
                    int startIndex = i;
                    int equalsIndex = -1;
                    while (i < length)
                    {
                        char ch = queryString[i];
                        if (ch == '=')
                        {
                            // Only the first '=' splits the pair, so "a=b=c" gives name "a" and
                            // value "b=c".
                            if (equalsIndex < 0)
                            {
                                equalsIndex = i;
                            }
                        }
                        else if (ch == '&')
                        {
                            break;
                        }
                        i++;
                    }
                    string name = null;
                    string value = null;
                    if (equalsIndex >= 0)
                    {
                        name = queryString.Substring(startIndex, equalsIndex - startIndex);
                        // For "x=1&y", the first pass has startIndex 0, equalsIndex 1 and stops at
                        // i = 3, so the value is Substring(2, 1) = "1". The second pass reads "y"
                        // with no '=', giving name "y" and a null value.
                        value = queryString.Substring(equalsIndex + 1, (i - equalsIndex) - 1);
                    }
                    else
                    {
                        name = queryString.Substring(startIndex, i - startIndex);
                    }
                    // When encoding is null, name and value each go through the encoding check on
                    // their own and may be decoded with different encodings.
                    if (isEncoded)
                    {
                        collection[MyUrlDeCode(name,encoding)] = MyUrlDeCode(value, encoding);
                    }
                    else
                    {
                        collection[name] = value;
                    }
                    // A trailing '&', as in "a=1&", leaves i on the last character and adds an
                    // empty entry under a null key.
                    if ((i == (length - 1)) && (queryString[i] == '&'))
                    {
                        collection[null] = string.Empty;
                    }
                }
            }
            return collection;
        }
        //解码Url
        public static string MyUrlDeCode(string str, Encoding encoding)
        {
            // The check runs only when no encoding is given; a supplied encoding is used as is.
            if (encoding == null && str != null)
            {
                Encoding utf8 = Encoding.UTF8;
                // HttpUtility.UrlEncode writes lowercase hex, so both sides are uppercased for the
                // comparison. Input with '+' never matches and falls to gb2312.
                string decoded = HttpUtility.UrlDecode(str.ToUpper(), utf8);
                string reencoded = HttpUtility.UrlEncode(decoded, utf8).ToUpper();
                // If decoding as UTF-8 and encoding again reproduces the input, the input is taken
                // as UTF-8; for example "%E4%B8%AD" round-trips and is decoded as UTF-8.
                if (str.ToUpper() == reencoded)
                {
                    encoding = Encoding.UTF8;
                }
                else
                {
                    encoding = Encoding.GetEncoding("gb2312");
                }
            }
            return HttpUtility.UrlDecode(str, encoding);
        }

        //编码HTML
        public static string HtmlEncode(string html)
        {
            return HttpUtility.HtmlEncode(html);
        }

        
        /// <summary>
        /// 编码Url
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string MyUrlEnCode(string str)
        {
            // Always encodes as UTF-8; HttpUtility writes lowercase hex escapes and turns spaces
            // into '+'.
            return HttpUtility.UrlEncode(str, Encoding.UTF8);
        }

        /// <summary>
        /// 返回json格式结果
        /// </summary>
        /// <param name="code">返回代码</param>
        /// <param name="obj">返回内容</param>
        /// <returns></returns>
        public static string ReturnJsonResult(int code, object msg)
        {
            string msgJson = JsonConvert.SerializeObject(msg,new IsoDateTimeConverter());
            // msgJson is already JSON and is inserted raw, so strings keep their quotes. For example,
            // code 0 with "ok" gives {"code":0,"msg":"ok"}. Dates are written in ISO 8601 form.
            return @"{""code"":" + code + @",""msg"":" + msgJson + @"}";
        }

        /// <summary>
        /// 返回json格式结果
        /// </summary>
        /// <param name="code">返回代码</param>
        /// <param name="msg">提示信息</param>
        /// <param name="result">返回内容</param>
        /// <returns></returns>
        public static string ReturnJsonResult(int code, object msg, object result)
        {
            string msgJson = JsonConvert.SerializeObject(msg, new IsoDateTimeConverter());
            string resultJson = JsonConvert.SerializeObject(result, new IsoDateTimeConverter());
            // Both parts are serialized separately and inserted raw; a null msg or result is
            // written as the JSON literal null.
            return @"{""code"":" + code + @",""msg"":" + msgJson + @",""result"":" + resultJson + @"}";
        }

    }
}
