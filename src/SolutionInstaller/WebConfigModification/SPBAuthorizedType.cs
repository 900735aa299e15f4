/*
 * Holds one workflow authorized type: the assembly, namespace and type name that become one
 * authorizedType web.config entry. XML serialization writes each value as an unqualified child
 * element.
 */
namespace ElriFen.SolutionInstaller.WebConfigModification
{
    using System;
    using System.Xml.Serialization;
    using System.Xml;

    [Serializable]
    public class SPBAuthorizedType
    {
        private string assemblyName;
        private string nameSpace;
        private string typeName;

        //sure to have the Form = Unqualified, so no namespace are created in the xml
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] 
        public string AssemblyName
        {
            get { return assemblyName; }
            set { assemblyName = value; }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] 
        public string NameSpace
        {
            get { return nameSpace; }
            set { nameSpace = value; }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] 
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }
    }
}
