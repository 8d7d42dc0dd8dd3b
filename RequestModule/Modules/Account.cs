/*
 * An empty class: it declares no members and holds no state.
 */
using RalsaRio.Interfaces;
using Newtonsoft.Json.Linq;

namespace RequestModule.Modules
{
    public class Account
    {
    }
}
