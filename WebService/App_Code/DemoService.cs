/*
 * Exposes an ASMX SOAP web service with one document-style operation that returns a greeting
 * stamped with the server's current time, along with a copy of the request it received. The
 * greeting comes back inside a small hierarchy of nested response classes. Five header classes
 * each carry one text value. They are bound as in-and-out headers, so whatever values arrive are
 * written back into the response headers.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace WebService
{
    /// <summary>
    /// RequestElement routing picks the method by the name of the body's first child element rather
    /// than by the SOAPAction header.
    /// </summary>
    [WebService(Namespace = AKSns)]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [SoapDocumentService(RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
    public class DemoService
    {
        public const string AKSns = "http://producer-v01.example/producer";
        public const string XRDns = "http://x-road.eu/xsd/x-road.xsd";

        /// <summary>
        /// Each header property's name must match the string given in a SoapHeader attribute below.
        /// The framework fills it from the incoming header and serializes it back out after the
        /// call.
        /// </summary>
        public consumer consumer { get; set; }

        public producer producer { get; set; }

        public userId userId { get; set; }

        public id id { get; set; }

        public service service { get; set; }


        [WebMethod]
        [SoapHeader("consumer", Direction = SoapHeaderDirection.InOut)]
        [SoapHeader("id", Direction = SoapHeaderDirection.InOut)]
        [SoapHeader("service", Direction = SoapHeaderDirection.InOut)]
        [SoapHeader("producer", Direction = SoapHeaderDirection.InOut)]
        [SoapHeader("userId", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("getHelloWorldResponse", Namespace = AKSns)]
        public getHelloWorldResponse getHelloWorld(getHelloWorldRequestParams getHelloWorld)
        {
            getHelloWorldResponse response = new getHelloWorldResponse();

            // Echoes the deserialized request back to the caller, replacing the empty one the
            // constructor created.
            response.request = getHelloWorld;
            response.response = new HelloWorldResponse();
            // Uses server local time; MMM takes its month abbreviation from the current culture,
            // and HH gives a 24-hour clock.
            response.response.HelloWorld = "Hello world, klokkan er:" + DateTime.Now.ToString("dd. MMM. yyyy HH:mm:ss");
            return response;
        }

        public class getHelloWorldResponse
        {
            public HelloWorldResponse response { get; set; }
            public getHelloWorldRequestParams request { get; set; }

            /// <summary>
            /// Pre-creating both children keeps them non-null, so the serializer writes them as
            /// elements rather than omitting them.
            /// </summary>
            public getHelloWorldResponse()
            {
                this.response = new HelloWorldResponse();
                this.request = new getHelloWorldRequestParams();
            }
        }
        public class HelloWorldResponse
        {
            public string HelloWorld { get; set; }
        }

        public class getHelloWorldRequestParams
        {
            public getHelloWorldRequest request { get; set; }
            public getHelloWorldRequestParams()
            {
                this.request = new getHelloWorldRequest();
            }
        }

        /// <summary>
        /// Has no members, so it serializes as an empty element.
        /// </summary>
        public class getHelloWorldRequest
        {
            public getHelloWorldRequest()
            {
            }
        }
    }

    /// <summary>
    /// XmlText makes the header serialize as a single element whose text content is Text.
    /// </summary>
    [XmlRoot("consumer", Namespace = DemoService.XRDns, IsNullable = false)]
    public class consumer : System.Web.Services.Protocols.SoapHeader
    {
        [XmlText()]
        public string Text
        {
            get;
            set;
        }
    }

    [XmlRoot("producer", Namespace = DemoService.XRDns, IsNullable = false)]
    public class producer : System.Web.Services.Protocols.SoapHeader
    {
        [XmlText()]
        public string Text { get; set; }
    }

    [XmlRoot("userId", Namespace = DemoService.XRDns, IsNullable = false)]
    public class userId : System.Web.Services.Protocols.SoapHeader
    {
        [XmlText()]
        public string Text { get; set; }
    }

    [XmlRoot("id", Namespace = DemoService.XRDns, IsNullable = false)]
    public class id : System.Web.Services.Protocols.SoapHeader
    {
        [XmlText()]
        public string Text { get; set; }
    }

    [XmlRoot("service", Namespace = DemoService.XRDns, IsNullable = false)]
    public class service : System.Web.Services.Protocols.SoapHeader
    {
        [XmlText()]
        public string Text { get; set; }
    }
}
