/*
 * Abstract description of a web.config node that can be turned into an SPWebConfigModification and
 * compared with existing ones. Subclasses supply the path, node name, full name and markup. This
 * class fixes the owner and builds EnsureChildNode modifications. The EqualsWith overloads decide
 * when two nodes, or a node and a stored modification, refer to the same entry.
 */
namespace ElriFen.SolutionInstaller.WebConfigModification
{
    using System;
    using Microsoft.SharePoint.Administration;

    public abstract class SPBWebConfigNode
    {
        private static readonly string OWNER = "ElriFen";

        public class Paths
        {
            public const String AuthorizedTypesPath = "configuration/System.Workflow.ComponentModel.WorkflowCompiler/authorizedTypes";
            public const String AuthorizedTypesPath2013 = @"configuration/System.Workflow.ComponentModel.WorkflowCompiler/authorizedTypes/targetFx";
            public const String AuthorizedTypesPath2016 = @"configuration/System.Workflow.ComponentModel.WorkflowCompiler/authorizedTypes/targetFx";
        }

        public class NodeNames
        {
            public const String AuthorizedType = "authorizedType";
        }

        #region Abstract properties

        public abstract string Path
        {
            get;
        }

        public abstract string NodeName
        {
            get;
        }

        #endregion

        #region Abstract methods

        public abstract string GetFullName();

        public abstract string GetValue();

        #endregion

        #region Virtual properties

        /// <summary>
        /// Owner tag put on every modification built here. Removal matches on it, so entries with
        /// another owner are left alone.
        /// </summary>
        public virtual string Owner
        {
            get
            {
                return SPBWebConfigNode.OWNER;
            }
        }

        #endregion

        #region Functionalities

        /// <summary>
        /// Sequence is always 0 and Type is EnsureChildNode, so SharePoint adds the markup under
        /// Path unless a node matching Name already exists there.
        /// </summary>
        public SPWebConfigModification GetWebConfigModification()
        {
            SPWebConfigModification modification = new SPWebConfigModification();

            modification.Name = this.GetFullName();
            modification.Owner = this.Owner;
            modification.Sequence = 0;
            modification.Path = this.Path;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Value = this.GetValue();

            return modification;
        }

        /// <summary>
        /// Compares the full name ignoring leading and trailing spaces, plus exact path and owner;
        /// the value is not compared. A stored modification with a null Name throws on Trim.
        /// </summary>
        public virtual bool EqualsWith(SPWebConfigModification modification)
        {
            if (modification == null)
            {
                return false;
            }

            return (this.GetFullName().Trim() == modification.Name.Trim()
            && this.Path == modification.Path
            && this.Owner == modification.Owner);
        }

        /// <summary>
        /// The node-to-node form also requires the same NodeName.
        /// </summary>
        public virtual bool EqualsWith(SPBWebConfigNode node)
        {
            if (node == null)
            {
                return false;
            }

            return (this.GetFullName().Trim() == node.GetFullName().Trim()
            && this.NodeName == node.NodeName
            && this.Path == node.Path
            && this.Owner == node.Owner);
        }

        #endregion
    }
}
