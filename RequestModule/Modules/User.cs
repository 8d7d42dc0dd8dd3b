using RalsaRio.Interfaces;
using Newtonsoft.Json.Linq;

namespace RequestModule.Modules
{
    public class User
    {
        /// <summary>
        /// Unknown command names return null. ResetPassword is asked before sign-in, so it goes
        /// through the encrypted RequestData with state 0.
        /// </summary>
        public static string Router(string commandName, object[] args)
        {
            string result = null;

            switch (commandName)
            {
                case "ResetPassword":
                    result = GlobalServices.RequestService.RequestData(WebService.Account, 0, "User", "ResetPassword", args[0].ToString());
                    break;
            }

            return result;
        }
    }
}
