/*
 * Batches web.config authorized-type changes for one web application and commits them on Update.
 * Callers queue nodes with AddChildNode and RemoveChildNode. Update first deletes stored
 * modifications that match queued removals, then appends queued additions not already stored. When
 * anything changed, it saves the web application and the farm's web service and applies the
 * modifications. The modification list lives on the farm-wide SPWebService reached through the
 * application's farm.
 */
namespace ElriFen.SolutionInstaller.WebConfigModification
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Microsoft.SharePoint.Administration;
    using ElriFen.SharePointInstaller;

    public class SPBWebConfigOperator
    {
        private SPWebApplication webApplication;
        private IList<SPBWebConfigNode> nodes;
        /// <summary>
        /// Nodes queued for removal. Queuing a removal also drops any equal pending addition from
        /// nodes.
        /// </summary>
        private IList<SPBWebConfigNode> nodesRemove;

        public SPBWebConfigOperator(Microsoft.SharePoint.Administration.SPWebApplication webApplication)
        {
            this.webApplication = webApplication;
            this.nodes = new List<SPBWebConfigNode>();
            this.nodesRemove = new List<SPBWebConfigNode>();
        }

        public void AddChildNode(SPBWebConfigNode node)
        {
            this.nodes.Add(node);
        }

        /// <summary>
        /// Add then Remove of the same node leaves only the removal. In the reverse order both are
        /// kept, so Update deletes the stored entry and then adds it back.
        /// </summary>
        public void RemoveChildNode(SPBWebConfigNode node)
        {
            this.nodesRemove.Add(node);
            int count = this.nodes.Count;
            // Walks backwards so that removing an item does not shift indexes that are still to be
            // visited.
            for (int i = (count - 1); i >= 0; i--)
            {
                SPBWebConfigNode item = this.nodes[i];
                if (item.EqualsWith(node))
                {
                    this.nodes.Remove(item);
                }
            }
        }

        private void RemoveNodesFromConfig(ref bool needUpdate)
        {
            foreach (SPBWebConfigNode node in this.nodesRemove)
            {
                // The collection is re-read for each node. Its count before and after the loop
                // tells whether this node removed anything.
                Collection<SPWebConfigModification> modifications = this.GetWebService().WebConfigModifications;
                int count = modifications.Count;
                for (int i = (count - 1); i >= 0; i--)
                {
                    SPWebConfigModification item = modifications[i];
                    if (node.EqualsWith(item))
                    {
                        modifications.Remove(item);
                    }
                }

                // needUpdate can only be switched on here; for example, 5 modifications becoming 4
                // sets it.
                needUpdate = needUpdate || (count > modifications.Count);
            }
        }

        private void AddNodesToConfig()
        {
            foreach (SPBWebConfigNode node in this.nodes)
            {
                // A node whose entry is already in the list is not appended again.
                Collection<SPWebConfigModification> modifications = this.GetWebService().WebConfigModifications;
                if (!modifications.Any(node.EqualsWith))
                {
                    modifications.Add(node.GetWebConfigModification());
                }
            }
        }

        private SPWebService GetWebService()
        {
            return this.webApplication.Farm.Services.GetValue<SPWebService>();
        }

        public void Update()
        {
            bool needUpdate = false;

            this.RemoveNodesFromConfig(ref needUpdate);

            // Any queued addition forces a save, even when every one was already present.
            if (this.nodes.Count > 0)
            {
                this.AddNodesToConfig();
                needUpdate = true;
            }

            if (needUpdate)
            {
                // Saves the web application, then the web service holding the modification list,
                // and finally applies the modifications to the web.config files.
                this.webApplication.Update();
                SPWebService webService = this.GetWebService();
                webService.Update();
                webService.ApplyWebConfigModifications();
            }
        }
    }
}
