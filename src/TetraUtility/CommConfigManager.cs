/*
 * Loads and caches the communication configuration behind a lazily created singleton. The first
 * Instance access runs the constructor, which reads ten XML-serialized tables from the
 * configuration directory through XMLConfig.LoadFile, then builds model and product group lists
 * from one model table document. Callers read the tables through properties, or query models and
 * groups through methods that return copies of the cached entries.
 * TetraCommConstants.CommConfigDir must be set before the first access, or construction throws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    public class CommConfigManager
    {
        private XMLConfig<HwIDRecord> _hwIDTable;
        private XMLConfig<FlashTypeRecord> _flashTypeConfigTable;
        private XMLConfig<MemMapRecord> _memMapConfigTable;
        private XMLConfig<FlashPackNamesRecord> _flashPackNamesTable;
        private XMLConfig<CPUTypeRecord> _cpuTypeConfigTable;
        private XMLConfig<FDIVersionMapRecord> _fdiVersionMapConfigTable;
        private XMLConfig<FlashstrapVersionMapRecord> _flashstrapVersionMapConfigTable;
        private XMLConfig<MemMapVersionMapRecord> _memMapVersionMapConfigTable;
        private XMLConfig<ModelHwIDMapRecord> _modelHwIDMapConfigTable;
        private XMLConfig<ReleaseIDTypeRecord> _releaseIDTypeTable;

        /// <summary>
        /// Created once under accessControl; it stays null if the constructor throws, so the next
        /// Instance access tries again.
        /// </summary>
        private static CommConfigManager _instance = null;
        private static object accessControl = new object();
        private List<TetraRadioModelInfo> _modelInfoList;
        private List<TetraProductGroupInfo> _groupInfoList;

        private string _configDir = string.Empty;

        /// <summary>
        /// A table file that can't be loaded does not stop construction, because LoadFile logs the
        /// error and returns an empty table. An empty directory setting or a failure reading the
        /// model table does throw.
        /// </summary>
        private CommConfigManager()
        {
            _configDir = TetraCommConstants.CommConfigDir;
            if (string.IsNullOrEmpty(_configDir)) { throw new System.Exception("Meta-data not init!"); }

            //init HW ID configuration
            _hwIDTable = XMLConfig<HwIDRecord>.LoadFile(Path.Combine(_configDir, "HwIDConfig.xml"));

            //init flash configuration
            _flashTypeConfigTable = XMLConfig<FlashTypeRecord>.LoadFile(Path.Combine(_configDir, "FlashConfig.xml"));

            //init memmap configuration
            _memMapConfigTable = XMLConfig<MemMapRecord>.LoadFile(Path.Combine(_configDir, "MemMapConfig.xml"));

            //init flashPackNames configuration
            _flashPackNamesTable = XMLConfig<FlashPackNamesRecord>.LoadFile(Path.Combine(_configDir, "FlashPackNamesConfig.xml"));

            //init CPUType configuration
            _cpuTypeConfigTable = XMLConfig<CPUTypeRecord>.LoadFile(Path.Combine(_configDir, "CPUTypeConfig.xml"));

            //init FDI version map configuration
            _fdiVersionMapConfigTable = XMLConfig<FDIVersionMapRecord>.LoadFile(Path.Combine(_configDir, "FDIVersionMapConfig.xml"));

            //init flashstrap version map configuration
            _flashstrapVersionMapConfigTable = XMLConfig<FlashstrapVersionMapRecord>.LoadFile(Path.Combine(_configDir, "FlashstrapVersionMapConfig.xml"));

            //init mem map version map configuration
            _memMapVersionMapConfigTable = XMLConfig<MemMapVersionMapRecord>.LoadFile(Path.Combine(_configDir, "MemMapVersionMapConfig.xml"));

            //init model-hw id map configuration
            _modelHwIDMapConfigTable = XMLConfig<ModelHwIDMapRecord>.LoadFile(Path.Combine(_configDir, "ModelHwIDMapConfig.xml"));

            //init ReleaseID type configuration
            _releaseIDTypeTable = XMLConfig<ReleaseIDTypeRecord>.LoadFile(Path.Combine(_configDir, "ReleaseIDTypeConfig.xml"));

            //init model table
            XmlDocument modelTableDoc = GetModelTableXmlDoc();
            // Both lists come from the same document in element order, so the lookups below return
            // the first matching entry in file order.
            _modelInfoList = BuildModelInfor(modelTableDoc);
            _groupInfoList = BuildGroupInfor(modelTableDoc);
        }

        public static CommConfigManager Instance
        {
            get
            {
                // Every access takes the lock, not just the first, so concurrent callers can't
                // create two instances.
                lock (accessControl)
                {
                    if (_instance == null)
                    {
                        _instance = new CommConfigManager();
                    }
                    return _instance;
                }
            }
        }

        public XMLConfig<HwIDRecord> HwIDTable            
        { 
            get { return _hwIDTable; }  
        }

        public XMLConfig<FlashTypeRecord> FlashTypeConfigTable            
        { 
            get { return _flashTypeConfigTable; }  
        }

        public XMLConfig<MemMapRecord> MemMapConfigTable 
        { 
            get { return _memMapConfigTable; } 
        }

        public XMLConfig<FlashPackNamesRecord> FlashPackNamesTable 
        { 
            get { return _flashPackNamesTable; }  
        }

        public XMLConfig<CPUTypeRecord> CpuTypeConfigTable               
        { 
            get { return _cpuTypeConfigTable; }  
        }
        public XMLConfig<FDIVersionMapRecord> FdiVersionMapConfigTable    
        { 
            get { return _fdiVersionMapConfigTable; }   
        }
        public XMLConfig<FlashstrapVersionMapRecord> FlashstrapVersionMapConfigTable              
        { 
            get { return _flashstrapVersionMapConfigTable; }  
        }
        public XMLConfig<MemMapVersionMapRecord> MemMapVersionMapConfigTable             
        { 
            get { return _memMapVersionMapConfigTable; }  
        }
        public XMLConfig<ModelHwIDMapRecord> ModelHwIDMapConfigTable             
        { 
            get { return _modelHwIDMapConfigTable; }  
        }
        public XMLConfig<ReleaseIDTypeRecord> ReleaseIDTypeTable
        {
            get { return _releaseIDTypeTable; }
        }
        /// <summary>
        /// Unlike GetModel and GetProductLineRecordList, these two properties return the cached
        /// lists themselves, so changes made through them are seen by every later caller.
        /// </summary>
        public List<TetraRadioModelInfo> ModelInfoList
        {
            get { return _modelInfoList; }
        }

        public List<TetraProductGroupInfo> GroupInfoList
        {
            get { return _groupInfoList; }
        }

        public TetraRadioModelInfo GetModel(int modelType)
        {
            // Returns a copy of the first model with this ModelType, or null when none matches.
            // The copy is shallow, but every property is a string or int, so editing it leaves the
            // cache untouched.
            return _modelInfoList.Where(rc => rc.ModelType == modelType).Select(rc => rc.Clone() as TetraRadioModelInfo)
                .FirstOrDefault();
        }

        //getModelBy unique model Number
        public TetraRadioModelInfo GetModel(string uniqueModelNumber)
        {
            // UniqueModelNumber is matched with exact, case-sensitive string equality.
            return _modelInfoList.Where(rc => rc.UniqueModelNumber == uniqueModelNumber).Select(rc => rc.Clone() as TetraRadioModelInfo)
                .FirstOrDefault();
        }

        /// <summary>
        /// return TetraRadioModelInfo by radio modelNumber and regionType
        /// </summary>
        public TetraRadioModelInfo GetModel(string modelNumber,string regionType)
        {
            string uniqueModelNumber = string.Empty;
            // A region of exactly "ccc" adds no suffix; any other region is appended in lowercase,
            // so model "M1" with region "EU" looks up "M1eu". The check is case-sensitive, so
            // "CCC" is appended as "ccc".
            if (regionType != "ccc")
                uniqueModelNumber = modelNumber + regionType.ToLowerInvariant();
            else
                uniqueModelNumber = modelNumber;

            return GetModel(uniqueModelNumber); 
        }

        /// <summary>
        /// return copies of the groups which belong to this product line, if none, return an empty list
        /// </summary>
        public List<TetraProductGroupInfo> GetProductLineRecordList(string productLine)
        {
            // The product line must match exactly, including case.
            return _groupInfoList.Where(rc => rc.ProductLine == productLine).Select(rc => rc.Clone() as TetraProductGroupInfo).ToList();
        }

        private List<TetraProductGroupInfo> BuildGroupInfor(XmlDocument xDoc)
        {
            List<TetraProductGroupInfo> groupList = new List<TetraProductGroupInfo>();

            // Enumerates the child elements of the first Model_Group element. If that element is
            // missing, the indexer returns null and the foreach throws.
            foreach (XmlElement ele in xDoc.DocumentElement["Model_Group"].ChildNodes.OfType<XmlElement>())
            {
                if (ele != null)
                {
                    // Attributes whose names match the group's property names are copied into the
                    // new object; attributes without a matching property are ignored.
                    TetraProductGroupInfo tmpProductGroupInfo = new TetraProductGroupInfo(ele);
                    groupList.Add(tmpProductGroupInfo);
                }
            }

            return groupList;
        }

        private List<TetraRadioModelInfo> BuildModelInfor(XmlDocument xDoc)
        {
            List<TetraRadioModelInfo> modelList = new List<TetraRadioModelInfo>();

            // Same layout as Model_Group: every child element of Model_Table becomes one model entry.
            foreach (XmlElement ele in xDoc.DocumentElement["Model_Table"].ChildNodes.OfType<XmlElement>())
            {
                if (ele != null)
                {
                    // ModelType and Codepage are converted to int here, so a non-numeric value in
                    // the model table throws and aborts construction.
                    TetraRadioModelInfo tmpModelInfo = new TetraRadioModelInfo(ele);
                    modelList.Add(tmpModelInfo);
                }
            }

            return modelList;
        }

        //get XmlDoc for the model table
        private XmlDocument GetModelTableXmlDoc()
        {
            // The model table is read from TetraCommConstants.ModelTableDir, a separate setting
            // from the configuration directory checked in the constructor.
            return CryptAndZipUtilty.LoadXmlWhenDebugOrUnmixDecompressXml(Path.Combine(TetraCommConstants.ModelTableDir, "model_table.xml"));
        }
    }
}
