/*
 * Serializable record of one feature: its id and whether it must be activated.
 */
using System;

namespace ElriFen.SharePointInstaller.Model
{
    [Serializable]
    public class FeatureInfo
    {
        public Guid Id { get; set; }
        public bool ActivationRequired { get; set; }
    }
}
