/*
 * Starts the demo web service through the run script, waits for its WSDL, then posts sample v4 and
 * v6 SOAP requests and compares the headers echoed back. As an xUnit class fixture, one Site
 * instance is created for SiteTests, shared by its tests and disposed once after them. Post sends
 * a fixed getHelloWorld SOAPAction and parses the reply as XML.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using Xunit;

namespace AddV6Headers.Tests
{
    /// <summary>
    /// The site as the README starts it: ./run in a process group of its own, ended as a whole.
    /// </summary>
    public class Site : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/DemoService.asmx";
        readonly Process _run;
        public readonly string Wsdl;

        public Site()
        {
            // The script is four levels up from the test output directory.
            string run = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../run");
            // setsid makes run lead a new process group whose id is this process id, and Dispose
            // depends on that.
            _run = Process.Start(new ProcessStartInfo("setsid", Path.GetFullPath(run)) { UseShellExecute = false });

            //The first request compiles App_Code, so wait for it a while.
            for (int i = 0; i < 120 && Wsdl == null; i++)
            {
                try
                {
                    // A successful download sets Wsdl and ends the loop; after 120 failures Wsdl
                    // stays null and the constructor returns anyway.
                    Wsdl = new WebClient().DownloadString(Url + "?wsdl");
                }
                catch (WebException)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Reads from the test output directory, so it needs no running site.
        /// </summary>
        public static XmlDocument Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            return doc;
        }

        public XmlDocument Post(XmlDocument request)
        {
            WebClient client = new WebClient();
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            client.Headers["SOAPAction"] = "\"http://producer-v01.example/producer/getHelloWorld\"";
            XmlDocument response = new XmlDocument();
            response.LoadXml(client.UploadString(Url, request.OuterXml));
            return response;
        }

        public void Dispose()
        {
            // The -- -pid form signals the whole process group, so the children of run stop too;
            // waiting lets kill finish first.
            Process.Start("kill", "-TERM -- -" + _run.Id).WaitForExit();
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        readonly Site _site;

        public SiteTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void WsdlNamesGetHelloWorld()
        {
            Assert.Contains("getHelloWorld", _site.Wsdl);
        }

        [Fact]
        public void V4HeadersAreEchoed()
        {
            XmlDocument request = Site.Load("v4-request.xml");
            XmlDocument response = _site.Post(request);

            Assert.Contains("Hello world, klokkan er:", response.InnerText);
            AssertHeadersEchoed(request, response, 5);
            // A v4 request must get nothing in the xroad.xsd namespace back.
            Assert.Empty(response.GetElementsByTagName("*", "http://x-road.eu/xsd/xroad.xsd"));
        }

        [Fact]
        public void V6HeadersAndNamespacesAreCopied()
        {
            XmlDocument request = Site.Load("v6-request.xml");
            XmlDocument response = _site.Post(request);

            AssertHeadersEchoed(request, response, 6);
            Assert.Equal("http://x-road.eu/xsd/xroad.xsd", response.DocumentElement.GetAttribute("xmlns:xrd"));
            Assert.Equal("http://x-road.eu/xsd/identifiers", response.DocumentElement.GetAttribute("xmlns:id"));
        }

        /// <summary>
        /// Each request header child must appear exactly once in the response header, matched by
        /// local name and namespace, with equal text.
        /// </summary>
        static void AssertHeadersEchoed(XmlDocument request, XmlDocument response, int count)
        {
            XmlNodeList headers = CheckHeader.GetHeader(request).ChildNodes;
            Assert.Equal(count, headers.Count);
            foreach (XmlNode header in headers)
            {
                XmlNodeList echoed = ((XmlElement)CheckHeader.GetHeader(response)).GetElementsByTagName(header.LocalName, header.NamespaceURI);
                Assert.Equal(header.InnerText, ((XmlNode)Assert.Single(echoed)).InnerText);
            }
        }
    }
}
