/*
 * XML-serialisable shapes for the results of the SDK probe script. The root holds system class
 * definitions (t-SystemDef) and non-system ones (t-SDKDef). SDKScript fills SystemDefs from zBODef
 * rows with SystemFlag set and SDKDefs from the rest. SDKProbe turns SystemDefs into paths to
 * exclude and uses SDKDefs to enrich the modifications it finds.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brironix.ERPAnalyser.Probe
{
    [XmlRoot(ElementName = "t-SDKDef")]
    public class SDKDef
    {
        [XmlElement(ElementName = "ClassName")]
        public string ClassName { get; set; }
        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so a definition without a date leaves the modification's CreateDate null when
        /// the probe copies it over.
        /// </summary>
        [XmlElement(ElementName = "CreateDate")]
        public System.DateTime? CreateDate { get; set; }
        [XmlElement(ElementName = "ClassType")]
        public string ClassType { get; set; }
        [XmlElement(ElementName = "SysRowID")]
        public string SysRowID { get; set; }
        /// <summary>
        /// SDKScript always writes 0 here.
        /// </summary>
        [XmlElement(ElementName = "SysRevID")]
        public int SysRevID { get; set; }
    }

    [XmlRoot(ElementName = "SDKData")]
    public class SDKData
    {
        /// <summary>
        /// The probe takes the first entry whose ClassName matches case-insensitively, so later
        /// duplicates are ignored.
        /// </summary>
        [XmlElement(ElementName = "t-SDKDef")]
        public List<SDKDef> SDKDefs { get; set; }

        [XmlElement(ElementName = "t-SystemDef")]
        public List<SystemDef> SystemDefs { get; set; }

        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }
    }
    public class SystemDef
    {
        [XmlElement(ElementName = "ClassName")]
        public string ClassName { get; set; }
        [XmlElement(ElementName = "ClassType")]
        public string ClassType { get; set; }
    }
}
