using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>Part 009 (Case) through the web server as the program starts it.</summary>
    public class CaseTests
    {
        static CaseTests()
        {
            RuntimeHelpers.RunClassConstructor(typeof(WebServerTests).TypeHandle); // starts the web server once
        }

        private static HttpWebResponse Get(string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(GlobalStates.WebServerUrl + path);
            request.Proxy = null;
            request.AllowAutoRedirect = false;
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        private static string Body(string path)
        {
            using (HttpWebResponse response = Get(path))
            {
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }

        [Fact]
        public void TheCaseListRendersInTheCaseLayout()
        {
            Assert.Matches("(?s)<title>案例</title>.*<h1>案例</h1>\\s*<ul id=\"caselist\"></ul>", Body("/case/learning_list"));
        }
    }
}
