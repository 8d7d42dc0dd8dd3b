using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>Part 018 (User, Account, Common) through the web server as the program starts it.</summary>
    public class UserTests
    {
        static UserTests()
        {
            RuntimeHelpers.RunClassConstructor(typeof(WebServerTests).TypeHandle); // starts the web server once
        }

        /// <summary>The response of a GET, or of a POST of the form field "json" when json is given; redirects are not followed.</summary>
        public static HttpWebResponse Request(string path, string json = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(GlobalStates.WebServerUrl + path);
            request.Proxy = null;
            request.AllowAutoRedirect = false;
            try
            {
                if (json != null)
                {
                    byte[] form = Encoding.UTF8.GetBytes("json=" + WebUtility.UrlEncode(json));
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream body = request.GetRequestStream())
                    {
                        body.Write(form, 0, form.Length);
                    }
                }
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        public static string Body(string path, string json = null)
        {
            using (HttpWebResponse response = Request(path, json))
            {
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }

        [Fact]
        public void TheKeepAliveProbeAnswersOk()
        {
            Assert.Equal("OK", Body("/common/test"));
        }

        [Fact]
        public void TheLoginPageHoldsTheFieldsThatLoginPostReads()
        {
            string page = Body("/user/login");

            Assert.Matches("(?s)<title>我的账号</title>.*<form id=\"login\" onsubmit=\"return send\\(this, '/user/LoginPost', true\\)\">", page);
            foreach (string field in new[] { "LoginName", "Password", "isremember" })
            {
                Assert.Contains("name=\"" + field + "\"", page);
            }
        }

        [Fact]
        public void PagesThatNeedALoginSendAVisitorToTheLoginPage()
        {
            using (HttpWebResponse response = Request("/user/changepsw"))
            {
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.EndsWith("/user/login", response.Headers["Location"]);
            }
            Assert.Equal("{\"code\":0,\"msg\":0}", Body("/common/CheckIsLogin"));
            Assert.Equal("{\"code\":0,\"msg\":0}", Body("/common/AddBookmark", "{\"title\":\"t\",\"type\":1,\"url\":\"/case/learning_list\"}"));
        }

        [Fact]
        public void AnActionThatThrowsRedirectsToTheErrorPageNamingItsUrl()
        {
            using (HttpWebResponse response = Request("/user/userdetail?userid=x"))
            {
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.Contains("/error.html?msg=", response.Headers["Location"]);
                Assert.Contains("userdetail", response.Headers["Location"]);
            }
        }
    }
}
