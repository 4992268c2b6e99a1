/*
 * Copies V6 identification data from a SOAP request document into its response document.
 * AppendMissingV6Headers first copies two namespace declaration attributes from the request root
 * onto the response root. It then makes sure the response has a Header placed before its Body.
 * Next it looks among the request header's direct children for elements whose objectType attribute
 * is SERVICE and SUBSYSTEM. Only when both are found are they copied, together with the id,
 * userId, issue and protocolVersion elements under the service element's prefix, and each is
 * copied only into a response that has no element of that qualified name.
 */
using System;
using System.Xml;

namespace AddV6Headers
{
    public static class CheckHeader
    {
        public static void AppendMissingV6Headers(XmlDocument request, XmlDocument response)
        {
            AppendEnvelope(request, response);
            // The Header must exist before any CheckNode call, because CheckNode does nothing when
            // the response has no header.
            AppendMissingResponseHeader(response);

            //Query for SERVICE and SUBSYSTEM strings from the request.
            //Query for protocolVersion, id, userId and issue tags from the request.
            //If there are nodes with SERVICE and SUBSYSTEM inner texts the tags actually are X-road V6 messages.
            XmlNode reqHeader = GetHeader(request);

            // Each variable keeps the first matching child; the null checks stop later matches
            // from replacing it.
            XmlNode service = null;
            XmlNode subsystem = null;
            if (reqHeader != null)
            {
                // Only direct children of the first Header are scanned, so deeper descendants are
                // never matched.
                for (int i = 0; i < reqHeader.ChildNodes.Count; i++)
                {
                    if (service == null)
                    {
                        // Both the attribute name and its value are compared case-insensitively,
                        // so objecttype="service" also matches.
                        if (HasLocalNameAndInnerText(reqHeader.ChildNodes[i], "objectType", "SERVICE"))
                        {
                            service = reqHeader.ChildNodes[i];
                        }
                    }
                    if (subsystem == null)
                    {
                        if (HasLocalNameAndInnerText(reqHeader.ChildNodes[i], "objectType", "SUBSYSTEM"))
                        {
                            subsystem = reqHeader.ChildNodes[i];
                        }
                    }
                }
            }
            
            // If either identifier is missing, the response keeps only the attribute and header
            // changes made above.
            if (service != null && subsystem != null)
            {
                //There are all the mandatory V6 Headers.
                CheckNode(service, response);
                CheckNode(subsystem, response);

                //Get the V6 NameSpace to find all relative Nodes.
                string NameSpace = GetV6NameSpace(service);

                // The names are built from the service element's prefix, so with prefix xrd this
                // looks for xrd:id. It takes the first match anywhere in the request, and an
                // element using another prefix for the same namespace is not found.
                XmlNode id = GetNodeByName(request, NameSpace + ":id");
                if (id != null)
                {
                    CheckNode(id, response);
                }
                XmlNode userId = GetNodeByName(request, NameSpace + ":userId");
                if (userId != null)
                {
                    CheckNode(userId, response);
                }

                XmlNode issue = GetNodeByName(request, NameSpace + ":issue");
                if (issue != null)
                {
                    CheckNode(issue, response);
                }
                XmlNode prot = GetNodeByName(request, NameSpace + ":protocolVersion");
                if (prot != null)
                {
                    CheckNode(prot, response);
                }
            }
        }

        public static XmlNode GetHeader(XmlDocument doc)
        {
            // The "*" namespace matches any element whose local name is Header, at any depth below
            // the root, and the first one in document order is returned.
            XmlNodeList nodes = doc.DocumentElement.GetElementsByTagName("Header", "*");
            if (nodes.Count > 0)
            {
                return nodes[0];
            }
            return null;
        }

        public static XmlNode GetBody(XmlDocument doc)
        {
            XmlNodeList nodes = doc.DocumentElement.GetElementsByTagName("Body", "*");
            if (nodes.Count > 0)
            {
                return nodes[0];
            }
            return null;
        }

        public static void CheckNode(XmlNode node, XmlDocument response)
        {
            //Check if the Node exists in the response XML, if not add it in the header.
            XmlNodeList respNode = response.GetElementsByTagName(node.Name);
            // Presence is tested by qualified name across the whole response, so an element with
            // the same prefix and name anywhere, even inside Body, counts as already present.
            if (respNode.Count == 0)
            {
                XmlNode respHeader = GetHeader(response);
                if (respHeader != null)
                {
                    // ImportNode makes a deep copy owned by the response document, which
                    // AppendChild needs, and the copy goes after any existing header children.
                    respHeader.AppendChild(respHeader.OwnerDocument.ImportNode(node, true));
                }
            }
        }

        public static void AppendMissingResponseHeader(XmlDocument response)
        {
            XmlNode respHeader = GetHeader(response);

            //If the response XML has no header, create one.
            if (respHeader == null)
            {
                //Existing Nodes
                XmlNode respBody = GetBody(response);

                //New Element
                XmlElement newElem = response.CreateElement("Header",
                                    "http://schemas.xmlsoap.org/soap/envelope/");
                // The new element is created in the SOAP envelope namespace and given the soap
                // prefix.
                newElem.Prefix = "soap";

                //"The Header must appear before the Body"
                response.DocumentElement.RemoveChild(respBody);
                // Removing Body and appending it again after the new Header places Header directly
                // before Body as the last two children.
                response.DocumentElement.AppendChild(newElem);
                response.DocumentElement.AppendChild(respBody);
            }
        }

        public static void AppendEnvelope(XmlDocument request, XmlDocument response)
        {
            XmlAttribute xroadAtr = null;
            XmlAttribute identifiersAtr = null;
            // If several root attributes carry the same namespace value, the later one overwrites
            // the earlier, so the last match is copied.
            for (int i = 0; i < request.DocumentElement.Attributes.Count; i++)
            {
                if (request.DocumentElement.Attributes[i].InnerText.ToLower() == "http://x-road.eu/xsd/xroad.xsd")
                {
                    xroadAtr = request.DocumentElement.Attributes[i];
                }
                else if (request.DocumentElement.Attributes[i].InnerText.ToLower() == "http://x-road.eu/xsd/identifiers")
                {
                    identifiersAtr = request.DocumentElement.Attributes[i];
                }
            }

            AddAttributeToDocument(response, xroadAtr);
            AddAttributeToDocument(response, identifiersAtr);
        }

        public static void AddAttributeToDocument(XmlDocument doc, XmlAttribute atr)
        {
            if (atr != null)
            {
                // The check uses the qualified name, for example xmlns:xrd, so an existing
                // attribute with that name keeps its own value.
                if (!doc.DocumentElement.HasAttribute(atr.Name))
                {
                    // The copy is built in the target document with the same prefix, local name
                    // and namespace, and the source attribute stays unchanged.
                    XmlAttribute newAtr = doc.CreateAttribute(atr.Prefix, atr.LocalName, atr.NamespaceURI);
                    newAtr.Value = atr.Value;

                    doc.DocumentElement.Attributes.Append(newAtr);
                }
            }
        }

        private static XmlNode GetNodeByName(XmlDocument doc, string name)
        {
            XmlNodeList nodes = doc.GetElementsByTagName(name);
            if (nodes.Count > 0)
            {
                return nodes[0];
            }
            return null;
        }

        public static bool HasLocalNameAndInnerText(XmlNode node, string LocalName, string InnerText)
        {
            // Nodes without an attribute collection, such as text nodes, cannot match.
            if (node.Attributes == null)
            {
                return false;
            }
            else if (node.Attributes.Count == 0)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < node.Attributes.Count; i++)
                {
                    // This returns true when any single attribute matches both the name and the
                    // value, ignoring case.
                    if (node.Attributes[i].InnerText.ToUpper() == InnerText.ToUpper() &&
                        node.Attributes[i].LocalName.ToUpper() == LocalName.ToUpper())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static string GetV6NameSpace(XmlNode node)
        {
            //All Nodes in head should have the same NameSpace, take the namespace from the first element.
            //<prefix:name namespace.../>            
            return node.Prefix;
        }

        /// <summary>
        /// Searches depth-first, parents before children, for the first element whose local name
        /// matches without regard to case. The input parameter carries the result through
        /// recursion, so a non-null input is returned unchanged.
        /// </summary>
        public static XmlElement FindNodeByLocalName(XmlNodeList nodes, string LocalName, XmlElement input)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (input != null)
                {
                    // Once a nested call has found a match, the search of the remaining siblings
                    // stops.
                    break;
                }

                if (nodes[i].LocalName.ToUpper()==LocalName.ToUpper())
                {
                    // The cast assumes that the matched node is an element.
                    input = (XmlElement)nodes[i];
                    break;
                }
                else if (nodes[i].ChildNodes.Count == 0)
                {
                    continue;
                }
                else if (input == null)
                {
                    input = FindNodeByLocalName(nodes[i].ChildNodes, LocalName, input);
                }
            }
            return input;
        }
    }
}
