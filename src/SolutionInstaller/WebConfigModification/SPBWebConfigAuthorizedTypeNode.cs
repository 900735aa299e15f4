/*
 * Describes one authorizedType entry in web.config for SharePoint's web.config modification
 * mechanism. It supplies the parent path for the detected product, an XPath-style name used to
 * find the entry, and the element markup to insert.
 */
namespace ElriFen.SolutionInstaller.WebConfigModification
{
    using ElriFen.SharePointInstaller;

	public class SPBWebConfigAuthorizedTypeNode : SPBWebConfigNode
	{
		private string assemblyName;
		private string nameSpace;
		private string typeName;

		public override string Path
		{
			get {
                // 2016 and 2019 are checked first. The 2016 and 2013 paths both end in targetFx. Any
                // other version uses the plain authorizedTypes path.
                if (SharePointEnvironment.IsMOSS2016Installed || SharePointEnvironment.IsMOSS2019Installed)
                {
                    return SPBWebConfigNode.Paths.AuthorizedTypesPath2016;
                }
                else if (SharePointEnvironment.IsMOSS2013Installed || SharePointEnvironment.IsWSS5Installed)
                {
                    return SPBWebConfigNode.Paths.AuthorizedTypesPath2013;
                }

                return SPBWebConfigNode.Paths.AuthorizedTypesPath;
            }
		}

		public override string NodeName
		{
			get { return SPBWebConfigNode.NodeNames.AuthorizedType; }
		}

		/// <summary>
		/// The two-argument form stores "*" as the type name.
		/// </summary>
		public SPBWebConfigAuthorizedTypeNode(string assemblyName, string nameSpace)
		:this(assemblyName, nameSpace, "*")
		{
		}

		public SPBWebConfigAuthorizedTypeNode(string assemblyName, string nameSpace, string typeName)
		{
			this.assemblyName = assemblyName;
			this.nameSpace = nameSpace;
			this.typeName = typeName;
		}

		public override string GetFullName()
		{
			return string.Format("{0}[@Assembly='{1}'][@Namespace='{2}'][@TypeName='{3}'][@Authorized='True']"
				, this.NodeName
				, this.assemblyName
				, this.nameSpace
				, this.typeName);
		}

		/// <summary>
		/// Produces the same values as element markup, for example &lt;authorizedType Assembly="A"
		/// Namespace="N" TypeName="T" Authorized="True" /&gt;. Name and value carry identical
		/// attributes, so the name locates exactly what the value inserts.
		/// </summary>
		public override string GetValue()
		{
			return string.Format("<{0} Assembly=\"{1}\" Namespace=\"{2}\" TypeName=\"{3}\" Authorized=\"True\" />"
				, this.NodeName
				, this.assemblyName
				, this.nameSpace
				, this.typeName);
		}
	}
}
