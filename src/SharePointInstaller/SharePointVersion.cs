/*
 * One bit per SharePoint edition, so a solution file can declare several supported versions by
 * ORing them together.
 */
using System;

namespace ElriFen.SharePointInstaller
{
    [Flags]
    public enum SharePointVersion
    {
        Unknown = 0x0000,
        WSS3 = 0x0001,
        MOSS2007 = 0x0002,
        WSS4 = 0x0004,
        MOSS2010 = 0x0008,
        WSS5 = 0x0010,
        MOSS2013 = 0x0020,
        MOSS2016 = 0x0040,
        MOSS2019 = 0x0080
    }
}
