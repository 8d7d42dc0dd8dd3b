using System.Resources;

namespace RalsaRio.MessageResource.Properties
{
    /// <summary>The program's message texts, read from Resources.resx.</summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new ResourceManager("RalsaRio.MessageResource.Properties.Resources", typeof(Resources).Assembly)); }
        }
    }
}
