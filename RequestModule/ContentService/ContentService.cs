/*
 * Calls the content web service over SOAP. Each public method invokes the remote operation of the
 * same name and returns its first result as a string. The quiz methods each send one JSON string
 * through Call, while RequestData sends a state, module, command and argument array. The endpoint
 * comes from the application settings.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

namespace RequestModule.ContentService
{
    /// <summary>Client of the content web service (SOAP 1.1): data requests and the quiz methods.</summary>
    [WebServiceBinding(Name = "ServiceSoap", Namespace = "http://tempuri.org/")]
    public class Service : SoapHttpClientProtocol
    {
        public Service()
        {
            // Invoke posts to Url, so changing this setting sends every call below to another
            // server.
            Url = Properties.Settings.Default.RequestModule_ContentService_Service;
        }

        [SoapDocumentMethod("http://tempuri.org/RequestData")]
        public string RequestData(int state, string module, string command, string[] args)
        {
            // Element 0 of the array Invoke returns holds the operation's return value.
            return (string)Invoke("RequestData", new object[] { state, module, command, args })[0];
        }

        /// <summary>
        /// Invoke looks the given name up among this class's SOAP-attributed methods, so each name
        /// passed here must exactly match the public method that calls it.
        /// </summary>
        private string Call(string method, string json)
        {
            return (string)Invoke(method, new object[] { json })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetQuizList")]
        public string GetQuizList(string json)
        {
            return Call("GetQuizList", json);
        }

        [SoapDocumentMethod("http://tempuri.org/GetOneQuizInfo")]
        public string GetOneQuizInfo(string json)
        {
            return Call("GetOneQuizInfo", json);
        }

        [SoapDocumentMethod("http://tempuri.org/GetQuizRelatedCase")]
        public string GetQuizRelatedCase(string json)
        {
            return Call("GetQuizRelatedCase", json);
        }

        [SoapDocumentMethod("http://tempuri.org/GetQuizQuestAnswer")]
        public string GetQuizQuestAnswer(string json)
        {
            return Call("GetQuizQuestAnswer", json);
        }

        [SoapDocumentMethod("http://tempuri.org/SubmitQuizQuestAnswer")]
        public string SubmitQuizQuestAnswer(string json)
        {
            return Call("SubmitQuizQuestAnswer", json);
        }

        [SoapDocumentMethod("http://tempuri.org/GetQuizCommentInfo")]
        public string GetQuizCommentInfo(string json)
        {
            return Call("GetQuizCommentInfo", json);
        }

        [SoapDocumentMethod("http://tempuri.org/GetQuizRecommendCase")]
        public string GetQuizRecommendCase(string json)
        {
            return Call("GetQuizRecommendCase", json);
        }

        [SoapDocumentMethod("http://tempuri.org/UpdateQuizUserScoreRate")]
        public string UpdateQuizUserScoreRate(string json)
        {
            return Call("UpdateQuizUserScoreRate", json);
        }
    }
}
