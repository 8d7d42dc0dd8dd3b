using System.IO;
using RalsaRio.Interfaces;
using Xunit;
using static RalsaRio.Tests.CourseTests;

namespace RalsaRio.Tests
{
    /// <summary>Part 002 (Toolbox) through the web server as the program starts it.</summary>
    public class ToolboxTests
    {
        static ToolboxTests()
        {
            Directory.CreateDirectory(Path.Combine(GlobalConstants.MiscPath, "js")); // as 017 makes it at the program's start
        }

        [Fact]
        public void TheToolListAndMyToolsRenderInTheToolboxLayout()
        {
            GlobalStates.VIPLevel = 0;
            Assert.Matches("(?s)<title>工具箱</title>.*<h1>工具箱</h1>\\s*<p>VIP 0</p>\\s*<ul id=\"toolboxlist\"></ul>", Body("/toolbox/toolboxlist"));
            Assert.Matches("(?s)<title>工具箱</title>.*<h1>我的工具</h1>\\s*<p>VIP 0</p>\\s*<ul id=\"toolboxmy\"></ul>", Body("/toolbox/toolboxmy"));
        }
    }
}
