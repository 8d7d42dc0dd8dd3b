using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    /// <summary>Part 001 (Course) through the web server as the program starts it.</summary>
    public class CourseTests
    {
        static CourseTests()
        {
            RuntimeHelpers.RunClassConstructor(typeof(WebServerTests).TypeHandle); // starts the web server once
        }

        internal static HttpWebResponse Get(string path)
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

        internal static string Body(string path)
        {
            using (HttpWebResponse response = Get(path))
            {
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }

        [Fact]
        public void TheCourseListRendersInTheCourseLayout()
        {
            Assert.Matches("(?s)<title>课程</title>.*<h1>课程</h1>\\s*<ul id=\"courselist\"></ul>", Body("/course/courselist"));
        }

        [Fact]
        public void ACoursePageWithoutCourseIdRedirectsToTheErrorPage()
        {
            using (HttpWebResponse response = Get("/course/chapterlist?x=1"))
            {
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.Equal("/error.html?msg=" + GlobalServices.CommonService.MyUrlEnCode("/course/chapterlist?x=1"), response.Headers["Location"]);
            }
        }
    }
}
