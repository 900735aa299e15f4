// Stand-in for SharePoint's farm object: no farm server exists here. The farm is the XML file
// named by the environment variable SHAREPOINT_FARM (see stubs/farm.xml), read afresh on each
// read of SPFarm.Local. Every change is made to this load and to the file as it is now, which is
// then written back.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public class SPFarm
    {
        private readonly string path;
        private SPServiceCollection services;
        private Hashtable properties;

        internal readonly XElement Root;

        private SPFarm(string path)
        {
            this.path = path;
            Root = XDocument.Load(path).Root;
        }

        /// <summary>
        /// Null on a machine that is not in a farm: SHAREPOINT_FARM unset or its file missing.
        /// </summary>
        public static SPFarm Local
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("SHAREPOINT_FARM");
                return string.IsNullOrEmpty(file) || !File.Exists(file) ? null : new SPFarm(file);
            }
        }

        internal void Change(string xpath, Action<XElement> change)
        {
            XDocument current = XDocument.Load(path);
            change(current.XPathSelectElement(xpath));
            change(Root.XPathSelectElement(xpath));
            current.Save(path);
        }

        internal static XElement ReadPackage(string file)
        {
            using (Stream stream = File.OpenRead(file))
            {
                return XDocument.Load(stream).Root;
            }
        }

        public SPSolutionCollection Solutions
        {
            get { return new SPSolutionCollection(this); }
        }

        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get { return new SPFeatureDefinitionCollection(Root); }
        }

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(this, "/Farm", Root); }
        }

        public SPServiceCollection Services
        {
            get { return services ?? (services = new SPServiceCollection(this)); }
        }

        public SPTimerService TimerService
        {
            get { return Services.GetValue<SPTimerService>(); }
        }

        /// <summary>
        /// The property bag: kept in this load until Update. A Version reads back as a Version.
        /// </summary>
        public Hashtable Properties
        {
            get
            {
                if (properties == null)
                {
                    properties = new Hashtable();
                    foreach (XElement property in Root.Elements("Property"))
                    {
                        string value = (string)property.Attribute("Value");
                        properties[(string)property.Attribute("Key")] = (string)property.Attribute("Type") == "Version" ? (object)new Version(value) : value;
                    }
                }
                return properties;
            }
        }

        /// <summary>
        /// This reads a fixed attribute of the farm file. SharePoint instead checks whether the
        /// current user is a farm administrator.
        /// </summary>
        public bool CurrentUserIsAdministrator()
        {
            return (bool?)Root.Attribute("CurrentUserIsAdministrator") == true;
        }

        public void Update()
        {
            Hashtable bag = Properties;
            Change("/Farm", farm =>
            {
                farm.Elements("Property").Remove();
                foreach (DictionaryEntry entry in bag)
                {
                    farm.Add(new XElement("Property", new XAttribute("Key", entry.Key), new XAttribute("Value", entry.Value),
                        new XAttribute("Type", entry.Value is Version ? "Version" : "String")));
                }
            });
        }
    }

    public class SPSolutionCollection
    {
        private readonly SPFarm farm;

        internal SPSolutionCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        public SPSolution this[Guid id]
        {
            get
            {
                XElement solution = farm.Root.Elements("Solution").FirstOrDefault(e => (Guid)e.Attribute("Id") == id);
                return solution == null ? null : new SPSolution(farm, solution);
            }
        }

        /// <summary>
        /// Reads the package's manifest (a plain XML file standing in for the cabinet file).
        /// </summary>
        public SPSolution Add(string file)
        {
            XElement package = SPFarm.ReadPackage(file);
            Guid id = (Guid)package.Attribute("SolutionId");
            if (this[id] != null)
            {
                throw new ArgumentException("A solution with the id " + id + " is already in the solution store.");
            }
            string name = file.Substring(Math.Max(file.LastIndexOf('/'), file.LastIndexOf('\\')) + 1);
            farm.Change("/Farm", root => root.Add(new XElement("Solution", new XAttribute("Id", id), new XAttribute("Name", name),
                new XAttribute("WebApplicationResources", (bool?)package.Attribute("WebApplicationResources") == true),
                new XAttribute("Deployed", false), package.Elements("Feature"))));
            return this[id];
        }
    }

    public class SPFeatureDefinitionCollection
    {
        private readonly XElement root;

        internal SPFeatureDefinitionCollection(XElement root)
        {
            this.root = root;
        }

        public SPFeatureDefinition this[Guid id]
        {
            get
            {
                XElement definition = root.Elements("FeatureDefinition").FirstOrDefault(e => (Guid)e.Attribute("Id") == id);
                return definition == null ? null : new SPFeatureDefinition(definition);
            }
        }
    }

    public class SPFeatureDefinition
    {
        private readonly XElement element;

        internal SPFeatureDefinition(XElement element)
        {
            this.element = element;
        }

        public Guid Id
        {
            get { return (Guid)element.Attribute("Id"); }
        }

        public Guid SolutionId
        {
            get { return (Guid?)element.Attribute("SolutionId") ?? Guid.Empty; }
        }

        public SPFeatureScope Scope
        {
            get { return (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), (string)element.Attribute("Scope")); }
        }

        /// <summary>
        /// The culture is ignored here and the single Title attribute is always returned.
        /// SharePoint resolves the title for the given culture.
        /// </summary>
        public string GetTitle(System.Globalization.CultureInfo culture)
        {
            return (string)element.Attribute("Title");
        }
    }

    /// <summary>
    /// An object of the stand-in farm: an element of the farm file, found again there by its name
    /// and key attribute.
    /// </summary>
    public abstract class SPFarmElement
    {
        internal readonly SPFarm farm;
        internal readonly XElement element;

        internal SPFarmElement(SPFarm farm, XElement element)
        {
            this.farm = farm;
            this.element = element;
        }

        internal string XPath(string key)
        {
            return string.Format("//{0}[@{1}='{2}']", element.Name, key, (string)element.Attribute(key));
        }
    }

    public class SPSolution : SPFarmElement
    {
        internal SPSolution(SPFarm farm, XElement element) : base(farm, element)
        {
        }

        public Guid Id
        {
            get { return (Guid)element.Attribute("Id"); }
        }

        public string Name
        {
            get { return (string)element.Attribute("Name"); }
        }

        public bool ContainsWebApplicationResource
        {
            get { return (bool)element.Attribute("WebApplicationResources"); }
        }

        public bool Deployed
        {
            get { return (bool)element.Attribute("Deployed"); }
        }

        /// <summary>
        /// Jobs run at once on the stand-in farm, so none is ever pending.
        /// </summary>
        public bool JobExists
        {
            get { return false; }
        }

        public Collection<SPWebApplication> DeployedWebApplications
        {
            get
            {
                Collection<SPWebApplication> applications = new Collection<SPWebApplication>();
                foreach (XElement target in element.Elements("DeployedTo"))
                {
                    applications.Add(new SPWebApplication(farm, farm.Root.Descendants("WebApplication").First(e => (Guid)e.Attribute("Id") == (Guid)target.Attribute("Id"))));
                }
                return applications;
            }
        }

        /// <summary>
        /// The time, globalInstallWPPackDlls and force arguments are ignored here, and the change
        /// is made at once. SharePoint instead schedules a timer job that deploys at the given
        /// time.
        /// </summary>
        public void Deploy(DateTime time, bool globalInstallWPPackDlls, Collection<SPWebApplication> webApplications, bool force)
        {
            farm.Change(XPath("Id"), solution =>
            {
                foreach (SPWebApplication application in webApplications)
                {
                    if (!solution.Elements("DeployedTo").Any(e => (Guid)e.Attribute("Id") == application.Id))
                    {
                        solution.Add(new XElement("DeployedTo", new XAttribute("Id", application.Id)));
                    }
                }
                InstallFeatureDefinitions(solution);
            });
        }

        public void Deploy(DateTime time, bool globalInstallWPPackDlls, bool force)
        {
            farm.Change(XPath("Id"), InstallFeatureDefinitions);
        }

        /// <summary>
        /// The time is ignored and the retraction happens at once, with no timer job as in
        /// SharePoint.
        /// </summary>
        public void Retract(DateTime time, Collection<SPWebApplication> webApplications)
        {
            farm.Change(XPath("Id"), solution =>
            {
                solution.Elements("DeployedTo").Where(e => webApplications.Any(a => a.Id == (Guid)e.Attribute("Id"))).Remove();
                if (!solution.Elements("DeployedTo").Any())
                {
                    UninstallFeatureDefinitions(solution);
                }
            });
        }

        public void Retract(DateTime time)
        {
            farm.Change(XPath("Id"), solution =>
            {
                solution.Elements("DeployedTo").Remove();
                UninstallFeatureDefinitions(solution);
            });
        }

        /// <summary>
        /// Replaces the solution's features with those of the new package, and the installed
        /// feature definitions too where it is deployed.
        /// </summary>
        public void Upgrade(string file)
        {
            // The upgrade is applied at once here. SharePoint runs an upgrade timer job.
            XElement package = SPFarm.ReadPackage(file);
            farm.Change(XPath("Id"), solution =>
            {
                solution.Elements("Feature").Remove();
                solution.Add(package.Elements("Feature"));
                if ((bool)solution.Attribute("Deployed"))
                {
                    UninstallFeatureDefinitions(solution);
                    InstallFeatureDefinitions(solution);
                }
            });
        }

        public void Delete()
        {
            farm.Change(XPath("Id"), solution => solution.Remove());
        }

        private static void InstallFeatureDefinitions(XElement solution)
        {
            solution.SetAttributeValue("Deployed", true);
            foreach (XElement feature in solution.Elements("Feature"))
            {
                if (!solution.Document.Root.Elements("FeatureDefinition").Any(e => (Guid)e.Attribute("Id") == (Guid)feature.Attribute("Id")))
                {
                    solution.Document.Root.Add(new XElement("FeatureDefinition", feature.Attributes(), new XAttribute("SolutionId", solution.Attribute("Id").Value)));
                }
            }
        }

        private static void UninstallFeatureDefinitions(XElement solution)
        {
            solution.SetAttributeValue("Deployed", false);
            solution.Document.Root.Elements("FeatureDefinition").Where(e => (string)e.Attribute("SolutionId") == solution.Attribute("Id").Value).Remove();
        }
    }
}
