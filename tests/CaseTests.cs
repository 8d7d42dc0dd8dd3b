using Xunit;
using static RalsaRio.Tests.CourseTests;

namespace RalsaRio.Tests
{
    /// <summary>Part 009 (Case) through the web server as the program starts it.</summary>
    public class CaseTests
    {
        [Fact]
        public void TheCaseListRendersInTheCaseLayout()
        {
            Assert.Matches("(?s)<title>案例</title>.*<h1>案例</h1>\\s*<ul id=\"caselist\"></ul>", Body("/case/learning_list"));
        }
    }
}
