using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    public class MessageResourceTests
    {
        [Fact]
        public void PartsGetTheirMessageTextByName()
        {
            Assert.Equal("服务器链接中断，请检查网络。", GlobalServices.MessageResourceService.GetResourceString("NotConnectServerAlert"));
        }
    }
}
