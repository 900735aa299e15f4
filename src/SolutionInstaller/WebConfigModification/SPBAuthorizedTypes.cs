/*
 * List wrapper for authorized types, serialized as repeated authorizedType elements. The
 * constructor starts Items as an empty list so callers can add at once, though the setter can
 * replace it.
 */
namespace ElriFen.SolutionInstaller.WebConfigModification
{
    using System;
    using System.Xml.Serialization;
    using System.Collections.Generic;

	[Serializable]
	public class SPBAuthorizedTypes
	{
		private List<SPBAuthorizedType> items;

        [XmlElement("authorizedType")] 
        public List<SPBAuthorizedType> Items
		{
			get { return items; }
            set { items = value; }
		}

        public SPBAuthorizedTypes()
		{
			items = new List<SPBAuthorizedType>();
		}
	}
}
