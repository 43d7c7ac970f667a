using Brironix.ERPAnalyser.Core;
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Linq;

namespace Brironix.ERPAnalyser.Probe
{
    /// <summary>
    /// LINQ to SQL mapping of the definitions table; properties without an explicit name map to
    /// columns of the same name.
    /// </summary>
    [Table(Name = "Ice.zBODef")]
    public class zBODef
    {
        [Column]
        public string ClassName { get; set; }

        [Column]
        public string Description { get; set; }


        [Column]
        public string ClassType { get; set; }

        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>
        /// The create date.
        /// </value>
        [Column]
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [system flag].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [system flag]; otherwise, <c>false</c>.
        /// </value>
        [Column]
        public bool SystemFlag { get; set; }

        /// <summary>
        /// Gets or sets the sys row ID.
        /// </summary>
        /// <value>
        /// The sys row ID.
        /// </value>
        [Column]
        public Guid SysRowID { get; set; }

        /// <summary>
        /// Gets or sets the sys rev ID.
        /// </summary>
        /// <value>
        /// The sys rev ID.
        /// </value>
        [Column]
        public byte[] SysRevID { get; set; }

    }

    /// <summary>
    /// Registered under "SDK" so RunProbeScript("SDK") in SDKProbe resolves to this script.
    /// </summary>
    [ProbeScript("SDK")]
    public class SDKScript : ProbeScript<SDKData>
    {
        public override SDKData Run()
        {
            // Reads the whole table once, then splits it in memory into system and custom
            // definitions.
            var definitions = Db.GetTable<zBODef>().ToList();

            // SystemFlag true rows become SystemDefs (used to exclude stock objects); false rows
            // become SDKDefs (the custom extensions). SysRevID is always reported as 0 rather than
            // the row version bytes.
            SDKData res = new SDKData
                {
                    SystemDefs = definitions.Where(x => x.SystemFlag).Select(x => new SystemDef { ClassName = x.ClassName, ClassType = x.ClassType }).ToList(),
                    SDKDefs = definitions.Where(x => !x.SystemFlag).Select(x => new SDKDef
                    {
                        ClassName = x.ClassName,
                        ClassType = x.ClassType,
                        CreateDate = x.CreateDate,
                        Description = x.Description,
                        SysRevID = 0,
                        SysRowID = x.SysRowID.ToString(),
                    }).ToList(),
                };

            //Special Edge Case as Ice.zBODef table does not contain records for these system SDK's
            List<SystemDef> specialList = new List<SystemDef>();
            // These two are appended after the split, so they always count as system definitions
            // and their files are never reported as custom.
            specialList.Add(new SystemDef { ClassName = "FSASyncWb", ClassType = "BO" });
            specialList.Add(new SystemDef { ClassName = "Import", ClassType = "BO" });

            // Appended after the table rows, so a name present in both appears twice; duplicates
            // only repeat an exclusion path.
            res.SystemDefs.AddRange(specialList);

            return res;
        }
    }
}
