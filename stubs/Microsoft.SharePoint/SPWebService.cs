// Stand-in for SharePoint's services, web applications, site collections, webs and feature
// collections, read from the farm file of stubs/Microsoft.SharePoint/SPFarm.cs.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Linq;

    public class SPServiceCollection : List<SPService>
    {
        internal SPServiceCollection(SPFarm farm)
        {
            Add(new SPWebService(farm, "ContentService"));
            Add(new SPWebService(farm, "AdministrationService"));
            Add(new SPTimerService(farm));
        }

        public T GetValue<T>() where T : SPService
        {
            return this.OfType<T>().First();
        }
    }

    public class SPService
    {
        protected readonly SPFarm farm;
        protected readonly string xpath;

        internal SPService(SPFarm farm, string name)
        {
            this.farm = farm;
            this.xpath = "/Farm/" + name;
        }

        protected XElement Element
        {
            get { return farm.Root.Element(xpath.Substring("/Farm/".Length)); }
        }

        public SPFarm Farm
        {
            get { return farm; }
        }

        public IEnumerable<SPJobDefinition> JobDefinitions
        {
            get { return Element.Elements("Job").Select(job => new SPJobDefinition { Title = (string)job.Attribute("Title") }).ToList(); }
        }

        public IEnumerable<SPRunningJob> RunningJobs
        {
            get { return Element.Elements("Job").Where(job => (bool?)job.Attribute("Running") == true).Select(job => new SPRunningJob { JobDefinitionTitle = (string)job.Attribute("Title") }).ToList(); }
        }
    }

    public class SPJobDefinition
    {
        public string Title { get; internal set; }
    }

    public class SPRunningJob
    {
        public string JobDefinitionTitle { get; internal set; }
    }

    public class SPServiceInstance
    {
    }

    public class SPTimerService : SPService
    {
        internal SPTimerService(SPFarm farm) : base(farm, "TimerService")
        {
        }

        public Collection<SPServiceInstance> Instances
        {
            get { return new Collection<SPServiceInstance>(Enumerable.Range(0, (int?)Element.Attribute("Instances") ?? 0).Select(i => new SPServiceInstance()).ToList()); }
        }
    }

    public class SPWebService : SPService
    {
        private Collection<SPWebConfigModification> modifications;

        internal SPWebService(SPFarm farm, string name) : base(farm, name)
        {
        }

        public static SPWebService ContentService
        {
            get { return SPFarm.Local.Services.GetValue<SPWebService>(); }
        }

        public static SPWebService AdministrationService
        {
            get { return (SPWebService)SPFarm.Local.Services[1]; }
        }

        public SPWebApplicationCollection WebApplications
        {
            get { return new SPWebApplicationCollection(Element.Elements("WebApplication").Select(e => new SPWebApplication(farm, e)).ToList()); }
        }

        /// <summary>
        /// Kept in this load until Update.
        /// </summary>
        public Collection<SPWebConfigModification> WebConfigModifications
        {
            get
            {
                return modifications ?? (modifications = new Collection<SPWebConfigModification>(Element.Elements("WebConfigModification").Select(e => new SPWebConfigModification
                {
                    Name = (string)e.Attribute("Name"),
                    Owner = (string)e.Attribute("Owner"),
                    Sequence = (uint)e.Attribute("Sequence"),
                    Path = (string)e.Attribute("Path"),
                    Type = (SPWebConfigModification.SPWebConfigModificationType)Enum.Parse(typeof(SPWebConfigModification.SPWebConfigModificationType), (string)e.Attribute("Type")),
                    Value = (string)e.Attribute("Value")
                }).ToList()));
            }
        }

        public void Update()
        {
            Collection<SPWebConfigModification> current = WebConfigModifications;
            farm.Change(xpath, service =>
            {
                service.Elements("WebConfigModification").Remove();
                service.Add(current.Select(m => new XElement("WebConfigModification", new XAttribute("Name", m.Name), new XAttribute("Owner", m.Owner),
                    new XAttribute("Sequence", m.Sequence), new XAttribute("Path", m.Path), new XAttribute("Type", m.Type), new XAttribute("Value", m.Value))));
            });
        }

        /// <summary>
        /// The stand-in farm has no web.config files: the modifications saved by Update are all
        /// there is.
        /// </summary>
        public void ApplyWebConfigModifications()
        {
        }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode,
            EnsureAttribute,
            EnsureSection
        }

        public string Name { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public string Path { get; set; }
        public SPWebConfigModificationType Type { get; set; }
        public string Value { get; set; }
    }

    public class SPWebApplicationCollection : List<SPWebApplication>
    {
        internal SPWebApplicationCollection(IEnumerable<SPWebApplication> applications) : base(applications)
        {
        }

        public bool IsEmpty
        {
            get { return Count == 0; }
        }
    }

    public class SPWebApplication : SPFarmElement
    {
        internal SPWebApplication(SPFarm farm, XElement element) : base(farm, element)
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

        public SPFarm Farm
        {
            get { return farm; }
        }

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(farm, XPath("Id"), element); }
        }

        public IEnumerable<SPSite> Sites
        {
            get { return element.Elements("Site").Select(e => new SPSite(farm, e)).ToList(); }
        }

        /// <summary>
        /// A web application keeps no unsaved state on the stand-in farm.
        /// </summary>
        public void Update()
        {
        }
    }
}

namespace Microsoft.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    public enum SPFeatureScope
    {
        Farm,
        WebApplication,
        Site,
        Web
    }

    public class SPFeature
    {
        public Guid DefinitionId { get; internal set; }
    }

    /// <summary>
    /// The features activated at one place: the farm, a web application, a site or a web.
    /// </summary>
    public class SPFeatureCollection
    {
        private readonly SPFarm farm;
        private readonly string xpath;
        private readonly XElement owner;

        internal SPFeatureCollection(SPFarm farm, string xpath, XElement owner)
        {
            this.farm = farm;
            this.xpath = xpath;
            this.owner = owner;
        }

        public SPFeature this[Guid featureId]
        {
            get { return owner.Elements("Feature").Any(e => (Guid)e.Attribute("Id") == featureId) ? new SPFeature { DefinitionId = featureId } : null; }
        }

        /// <summary>
        /// This adds another Feature element even when the id is already active at this place. It
        /// also checks neither that the definition is installed nor that its scope fits.
        /// SharePoint's Add(Guid) throws in each of those cases.
        /// </summary>
        public SPFeature Add(Guid featureId)
        {
            farm.Change(xpath, place => place.Add(new XElement("Feature", new XAttribute("Id", featureId))));
            return this[featureId];
        }

        public void Remove(Guid featureId)
        {
            farm.Change(xpath, place => place.Elements("Feature").Where(e => (Guid)e.Attribute("Id") == featureId).Remove());
        }
    }

    public class SPSite : SPFarmElement, IDisposable
    {
        internal SPSite(SPFarm farm, XElement element) : base(farm, element)
        {
        }

        public string Url
        {
            get { return (string)element.Attribute("Url"); }
        }

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(farm, XPath("Url"), element); }
        }

        public IEnumerable<SPWeb> AllWebs
        {
            get { return element.Elements("Web").Select(e => new SPWeb(farm, e)).ToList(); }
        }

        /// <summary>
        /// Dispose does nothing here, whereas SharePoint's SPSite releases its unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : SPFarmElement, IDisposable
    {
        internal SPWeb(SPFarm farm, XElement element) : base(farm, element)
        {
        }

        public string Url
        {
            get { return (string)element.Attribute("Url"); }
        }

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(farm, XPath("Url"), element); }
        }

        /// <summary>
        /// Dispose does nothing here, whereas SharePoint's SPWeb releases its unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
