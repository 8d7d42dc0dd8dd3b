using System.Web.Services;
using System.Web.Services.Protocols;

namespace RequestModule.AccountService
{
    /// <summary>Client of the account web service (SOAP 1.1): session, sign-in, messages and data requests.</summary>
    [WebServiceBinding(Name = "ServiceSoap", Namespace = "http://tempuri.org/")]
    public class Service : SoapHttpClientProtocol
    {
        public Service()
        {
            Url = Properties.Settings.Default.RequestModule_AccountService_Service;
        }

        /// <summary>The session id, encrypted with the program's own key.</summary>
        [SoapDocumentMethod("http://tempuri.org/ConnectServer")]
        public string ConnectServer(string ip)
        {
            return (string)Invoke("ConnectServer", new object[] { ip })[0];
        }

        /// <summary>The messages waiting, "-99" for a login made elsewhere; encrypted with the session id.</summary>
        [SoapDocumentMethod("http://tempuri.org/KeepAlive")]
        public string KeepAlive()
        {
            return (string)Invoke("KeepAlive", new object[0])[0];
        }

        /// <summary>Marks the messages up to this id as received.</summary>
        [SoapDocumentMethod("http://tempuri.org/AcceptMessages")]
        public void AcceptMessages(int id)
        {
            Invoke("AcceptMessages", new object[] { id });
        }

        [SoapDocumentMethod("http://tempuri.org/LoginOn")]
        public string LoginOn(string json)
        {
            return (string)Invoke("LoginOn", new object[] { json })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/Logout")]
        public string Logout()
        {
            return (string)Invoke("Logout", new object[0])[0];
        }

        [SoapDocumentMethod("http://tempuri.org/RequestData")]
        public string RequestData(int state, string module, string command, string[] args)
        {
            return (string)Invoke("RequestData", new object[] { state, module, command, args })[0];
        }
    }
}
