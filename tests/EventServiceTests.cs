/*
 * Checks that EventService.PublishEvent calls each handler subscribed under one name, in the order
 * they subscribed, with the published arguments.
 */
using System.Collections.Generic;
using RalsaRio.Interfaces;
using Xunit;

namespace RalsaRio.Tests
{
    public class EventServiceTests
    {
        [Fact]
        public void PublishReachesEverySubscriberWithItsArguments()
        {
            var seen = new List<string>();
            GlobalServices.EventService.SubscribeEvent("TestEventA", args => seen.Add("first:" + args[0]));
            GlobalServices.EventService.SubscribeEvent("TestEventA", args => seen.Add("second:" + args[0]));

            GlobalServices.EventService.PublishEvent("TestEventA", "x");

            Assert.Equal(new[] { "first:x", "second:x" }, seen);
        }
    }
}
