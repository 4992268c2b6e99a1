using System;
using System.Linq;
using System.Web;
using System.Web.Services.Protocols;
using System.IO;
using System.Xml;

namespace AddV6Headers
{
    public class InterceptResponse : SoapExtension
    {
        Stream _originalStream;
        Stream _workingStream;

        /// <summary>
        /// This function investigates the ASMX message as it is serialized and deserialized.
        /// We wish to capture the outgoing message and so replace the original serialization's output stream, named
        /// _workingStream, with a MemoryStream object where it can be investigated. The actual sent output is from
        /// the _originalStream
        /// </summary>
        /// <param name="stream">the stream to be replaced with a workable stream object</param>
        /// <returns>the stream to be replaced with a workable stream object</returns>

        public override Stream ChainStream(Stream stream)
        {
            // The serializer reads and writes _workingStream; only what is copied back reaches
            // _originalStream.
            _originalStream = stream;
            _workingStream = new MemoryStream();
            return _workingStream;
        }

        public override object GetInitializer(Type serviceType)
        {
            return null;
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return null;
        }

        public override void Initialize(object initializer)
        {
        }

        /// <summary>
        /// The main body of the SoapExtension.
        /// </summary>
        /// <param name="message">the SOAP Web Service request-response pair</param>

        public override void ProcessMessage(System.Web.Services.Protocols.SoapMessage message)
        {
            switch (message.Stage)
            {
                case SoapMessageStage.BeforeDeserialize:
                    // The raw incoming stream is copied into the buffer and rewound so
                    // deserialization reads from its start.
                    AppCode.Copy(_originalStream, _workingStream);
                    AppCode.RewindStream(_workingStream);
                    break;
                    

                case SoapMessageStage.AfterDeserialize:
                    break;

                case SoapMessageStage.BeforeSerialize:
                    break;

                case SoapMessageStage.AfterSerialize:
                    // After serialization the buffer is positioned at its end, so it is rewound
                    // before being read back.
                    AppCode.RewindStream(_workingStream);
                    _workingStream = AppendV6Info(_workingStream);
                    // Without this copy none of the response would be written to the outgoing
                    // stream.
                    AppCode.Copy(_workingStream, _originalStream);
                    break;
            }
        }

        private Stream AppendV6Info(Stream input)
        {
            //Handle the request as an XMLDocument.
            XmlDocument requestDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the request are not
            // fetched.
            requestDoc.XmlResolver = null;
            // The request is read again from HttpContext.Current, which is null outside an HTTP
            // request, so this line would then throw.
            requestDoc.LoadXml(AppCode.GetRequestBody(HttpContext.Current.Request.InputStream));
           
            //Handle the response as an XML Document like the request.
            if (input.CanRead && input.CanSeek)
            {
                input.Position = 0;
                StreamReader reader = new StreamReader(input);
                string output = reader.ReadToEnd();

                XmlDocument response = new XmlDocument();
                response.LoadXml(output);
                // Check and add X-Road V6 Headers if they are missing
                CheckHeader.AppendMissingV6Headers(requestDoc,response);
                

                // return output from the XML Document stream
                return AppCode.GenerateStreamFromString(response.InnerXml);
            }
            else return input;
            
        }
    }

}
