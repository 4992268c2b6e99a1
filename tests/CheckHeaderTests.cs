/*
 * Tests CheckHeader on SOAP envelopes built in memory, using the sample v6-request.xml as the
 * request. They check that a header is inserted before the Body, that a node already in the
 * response is kept rather than duplicated, that removing the SERVICE or SUBSYSTEM objectType
 * leaves the header empty, and that FindNodeByLocalName searches nested nodes without regard to
 * case.
 */
using System.Xml;
using Xunit;

namespace AddV6Headers.Tests
{
    public class CheckHeaderTests
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// Puts the header markup, which may be empty, between the Envelope start tag and the Body.
        /// </summary>
        static XmlDocument Response(string header)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<soap:Envelope xmlns:soap=\"" + SoapNs + "\">" + header + "<soap:Body><r/></soap:Body></soap:Envelope>");
            return doc;
        }

        [Fact]
        public void ResponseWithoutHeaderGetsOneBeforeBody()
        {
            XmlDocument response = Response("");
            CheckHeader.AppendMissingV6Headers(Site.Load("v6-request.xml"), response);

            // Body was the only child before the call, so FirstChild is the Header only if it went
            // in front of Body.
            XmlNode header = response.DocumentElement.FirstChild;
            Assert.Equal("Header", header.LocalName);
            Assert.Equal(SoapNs, header.NamespaceURI);
            Assert.Equal("Body", header.NextSibling.LocalName);
            Assert.Equal(6, header.ChildNodes.Count);
        }

        [Fact]
        public void NodeTheResponseHoldsIsNotAddedTwice()
        {
            XmlDocument response = Response("<soap:Header><xrd:id xmlns:xrd=\"http://x-road.eu/xsd/xroad.xsd\">own</xrd:id></soap:Header>");
            CheckHeader.AppendMissingV6Headers(Site.Load("v6-request.xml"), response);

            // The original xrd:id keeps its text and stays single, while the header still reaches
            // six children.
            Assert.Equal("own", ((XmlNode)Assert.Single(response.GetElementsByTagName("xrd:id"))).InnerText);
            Assert.Equal(6, CheckHeader.GetHeader(response).ChildNodes.Count);
        }

        [Theory]
        [InlineData("SERVICE")]
        [InlineData("SUBSYSTEM")]
        public void RequestWithoutServiceOrSubsystemGetsNoV6Header(string objectType)
        {
            XmlDocument request = Site.Load("v6-request.xml");
            // Matches objectType in any namespace, but the removal names the identifiers
            // namespace.
            XmlElement node = (XmlElement)request.SelectSingleNode("//*[@*[local-name()='objectType']='" + objectType + "']");
            node.RemoveAttribute("objectType", "http://x-road.eu/xsd/identifiers");
            XmlDocument response = Response("");
            CheckHeader.AppendMissingV6Headers(request, response);

            Assert.Empty(CheckHeader.GetHeader(response).ChildNodes);
            Assert.Equal("http://x-road.eu/xsd/xroad.xsd", response.DocumentElement.GetAttribute("xmlns:xrd"));
            Assert.Equal("http://x-road.eu/xsd/identifiers", response.DocumentElement.GetAttribute("xmlns:id"));
        }

        [Fact]
        public void FindNodeByLocalNameSearchesNestedNodesInAnyCase()
        {
            XmlDocument request = Site.Load("v6-request.xml");

            // The upper-case SERVICECODE still finds the element, so the match ignores case.
            Assert.Equal("getHelloWorld", CheckHeader.FindNodeByLocalName(request.ChildNodes, "SERVICECODE", null).InnerText);
            Assert.Null(CheckHeader.FindNodeByLocalName(request.ChildNodes, "missing", null));
        }
    }
}
