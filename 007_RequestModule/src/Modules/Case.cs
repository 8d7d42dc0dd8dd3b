using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Managers;
using RalsaRio.Json.Linq;

namespace RequestModule.Modules
{
    public class Case
    {
    }
}
