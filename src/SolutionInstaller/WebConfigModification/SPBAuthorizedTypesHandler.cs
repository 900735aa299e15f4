/*
 * Configuration section handler that turns an authorized-types section into an SPBAuthorizedTypes.
 * It reads the Assembly, Namespace and TypeName attributes of every authorizedType element, in
 * document order.
 */
namespace ElriFen.SolutionInstaller.WebConfigModification
{
    using System.Configuration;
    using System.Xml;

    public class SPBAuthorizedTypesHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return Deserialize(section.OuterXml);
        }

        public SPBAuthorizedTypesHandler()
        {
        }

        private SPBAuthorizedTypes Deserialize(string authorizedTypesXml)
        {
            SPBAuthorizedTypes result = new SPBAuthorizedTypes();

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(authorizedTypesXml);

            // GetElementsByTagName matches at any depth, not only direct children of the section
            // element.
            XmlNodeList nodes = xmlDocument.GetElementsByTagName("authorizedType");
            foreach (XmlNode node in nodes)
            {
                SPBAuthorizedType authorizedType = new SPBAuthorizedType();
                // A missing attribute makes the indexer return null, so .Value throws
                // NullReferenceException and one incomplete element stops the whole section from
                // loading.
                authorizedType.AssemblyName = node.Attributes["Assembly"].Value;
                authorizedType.NameSpace = node.Attributes["Namespace"].Value;
                authorizedType.TypeName = node.Attributes["TypeName"].Value;
                result.Items.Add(authorizedType);
            }

            return result;
        }
    }
}
