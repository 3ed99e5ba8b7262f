// Stand-in for the database web service of the ExPresso server (wsExpressoDB.asmx), which cannot
// be had here. It answers the SOAP 1.1 calls of its proxy (namespace http://tempuri.org/) on
// 127.0.0.1 over HTTP, keeps the records in its data folder (see Store.cs) and picks and orders
// them with the WHERE and ORDER BY fragments the callers send.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ExPressoWebServiceStandIn
{
    static class Program
    {
        private static readonly XNamespace s_soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace s_xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace s_xsd = "http://www.w3.org/2001/XMLSchema";

        static void Main()
        {
            string data = Setting("EXPRESSO_WEBSERVICE_DATA", Path.Combine(Environment.CurrentDirectory, "data"));
            string port = Setting("EXPRESSO_WEBSERVICE_PORT", "18080");
            Store store = new Store(data);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/ExPressoWebService/");
            listener.Start();
            Console.WriteLine("Web service stand-in: http://127.0.0.1:{0}/ExPressoWebService/wsExpressoDB.asmx, data in {1}", port, data);
            while (true)
            {
                Answer(store, listener.GetContext());
            }
        }

        static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>One SOAP call: the body's first element names the method; a failure is a SOAP fault.</summary>
        static void Answer(Store store, HttpListenerContext context)
        {
            XElement body;
            try
            {
                XDocument request;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request = XDocument.Parse(reader.ReadToEnd());
                }
                XElement call = request.Root.Element(s_soap + "Body").Elements().First();
                body = store.Call(call);
                context.Response.StatusCode = 200;
            }
            catch (Exception error)
            {
                body = new XElement(s_soap + "Fault",
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", error.Message));
                context.Response.StatusCode = 500;
            }
            XElement envelope = new XElement(s_soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", s_soap),
                new XAttribute(XNamespace.Xmlns + "xsi", s_xsi),
                new XAttribute(XNamespace.Xmlns + "xsd", s_xsd),
                new XElement(s_soap + "Body", body));
            byte[] bytes = new UTF8Encoding(false).GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }
}
