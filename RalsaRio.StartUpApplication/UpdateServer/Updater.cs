using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace RalsaRio.StartUpApplication.UpdateServer
{
    /// <summary>Client of the update web service (SOAP 1.1).</summary>
    [WebServiceBinding(Name = "AppStartUpdateSoap", Namespace = "http://tempuri.org/")]
    [XmlInclude(typeof(object[]))]
    public class Updater : SoapHttpClientProtocol
    {
        public Updater()
        {
            Url = "http://127.0.0.1:3050/updateserver/AppStartUpdate.asmx";
        }

        [SoapDocumentMethod("http://tempuri.org/CanConnectServer")]
        public bool CanConnectServer()
        {
            return (bool)Invoke("CanConnectServer", new object[0])[0];
        }

        /// <summary>Each element: { relative path, last write "yyyy-MM-dd HH:mm:ss", force update }.</summary>
        [SoapDocumentMethod("http://tempuri.org/GetUpdateFileList")]
        public object[] GetUpdateFileList(string cfgFile)
        {
            return (object[])Invoke("GetUpdateFileList", new object[] { cfgFile })[0];
        }

        /// <summary>{ bzip2 data, last write "yyyy-MM-dd HH:mm:ss", original length }.</summary>
        [SoapDocumentMethod("http://tempuri.org/GetWantedFileByCfg")]
        public object[] GetWantedFileByCfg(string cfgFile, string fileName)
        {
            return (object[])Invoke("GetWantedFileByCfg", new object[] { cfgFile, fileName })[0];
        }
    }
}
