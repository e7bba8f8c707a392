/*
 * Maps two XML documents onto plain classes for XmlSerializer: the types in this namespace
 * describe a cancellation batch, and the types in the second namespace describe an RPS batch. In
 * each namespace a root class holds three header strings and an array of detail records. A
 * NewDataSet class can carry several such roots at once. Every leaf value is a string, so number
 * and date formatting is left to whoever fills or reads the objects, and nothing here validates
 * them. All elements are unqualified and the roots use the empty namespace, so the XML carries no
 * namespace prefixes.
 */
namespace nfse_gardevia_enviarCancelamento {
    
    
    /// <summary>
    /// Serializes as a root element named tcLoteCancelamento in the empty namespace.
    /// IsNullable=false means a null instance is not written as an xsi:nil element.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class tcLoteCancelamento {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsCodCadBic;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVrsArq;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsChvAcs;
        
        /// <summary>
        /// XmlArray plus XmlArrayItem give two levels of nesting: a tcNotCan wrapper element that
        /// contains one tcInfNotCan child per array entry. With IsNullable=false, null entries are
        /// not written as nil elements. A null array leaves out the tcNotCan wrapper entirely.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("tcInfNotCan", typeof(tcLoteCancelamentoTcNotCanTcInfNotCan), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public tcLoteCancelamentoTcNotCanTcInfNotCan[] tcNotCan;
    }
    
    /// <summary>
    /// Holds one cancellation record. With the default XmlElement settings, a field left null is
    /// left out of the output instead of being written as an empty element.
    /// </summary>
    public class tcLoteCancelamentoTcNotCanTcInfNotCan {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsNumNot;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsCodVer;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsDesMotCan;
    }
    
    /// <summary>
    /// Has the same root element name as the NewDataSet class in the RPS namespace. The
    /// XmlSerializer must be built for the right C# type, because the XML alone does not tell the
    /// two apart.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class NewDataSet {
        
        /// <summary>
        /// With XmlElement instead of XmlArray, each entry appears directly under NewDataSet as a
        /// repeated tcLoteCancelamento element, with no wrapper. For example, two entries give two
        /// sibling tcLoteCancelamento elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("tcLoteCancelamento")]
        public tcLoteCancelamento[] Items;
    }
}

namespace nfse_gardevia_enviarloterps {
    
    /// <summary>
    /// Uses the same header fields as tcLoteCancelamento, but its root element is named tcLoteRps
    /// and its detail collection holds RPS records instead of cancellation records.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class tcLoteRps {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsCodCadBic;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVrsArq;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsChvAcs;
        
        /// <summary>
        /// Nests the same way as the cancellation array: a tcRps wrapper element with tcInfRps
        /// children. A null array leaves out the wrapper, and null entries are not written as nil
        /// elements.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("tcInfRps", typeof(tcLoteRpsTcRpsTcInfRps), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public tcLoteRpsTcRpsTcInfRps[] tcRps;
    }
    
    /// <summary>
    /// Holds one RPS record: flat string fields followed by a nested item list. Each null field is
    /// left out of the XML, so the caller decides which elements appear by setting or not setting
    /// each field.
    /// </summary>
    public class tcLoteRpsTcRpsTcInfRps {
        
        /// <summary>
        /// Numeric-looking fields such as this one, and the monetary and rate fields below, are
        /// written exactly as given. For example, a value of "1" is written as the text 1, with no
        /// padding or reformatting.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsNumRps;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsCodVer;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVrsImp;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsNumDocTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsInsEstTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsInsMunTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsNomTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsDesEndTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsNomBaiTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsNomCidTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsCodEstTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsCEPTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsEmlTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsTlfTmd;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsCodAti;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsPerAlq;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsFrmTrb;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsTipRec;
        
        /// <summary>
        /// The two date fields are plain strings, so their text format is whatever the caller puts
        /// here. No DateTime conversion takes place.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsDatEmsRps;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsDatEmsNFSe;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVlrDed;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVlrDsc;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVlrPIS;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVlrCOFINS;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVlrINSS;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVlrIR;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVlrCSLL;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVlrOtrRtn;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsDesOtrRtn;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsObs;
        
        /// <summary>
        /// Produces a tcItensRps wrapper with one tcItemRps child per entry. This is the third
        /// level of nesting under the root: tcLoteRps, then tcRps/tcInfRps, then
        /// tcItensRps/tcItemRps.
        /// </summary>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("tcItemRps", typeof(tcLoteRpsTcRpsTcInfRpsTcItensRpsTcItemRps), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public tcLoteRpsTcRpsTcInfRpsTcItensRpsTcItemRps[] tcItensRps;
    }
    
    /// <summary>
    /// Holds one line item of an RPS record. Quantity and unit value are strings, so any total must
    /// be computed outside these classes.
    /// </summary>
    public class tcLoteRpsTcRpsTcInfRpsTcItensRpsTcItemRps {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsSeqItem;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsDesSvc;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsQdeSvc;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string tsVlrUnt;
    }
    
    /// <summary>
    /// Acts as the root for a set of RPS batches. It mirrors the NewDataSet class in the
    /// cancellation namespace.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class NewDataSet {
        
        /// <summary>
        /// Writes each batch directly as a sibling tcLoteRps element under NewDataSet, with no
        /// wrapper. An empty or null array produces an empty NewDataSet element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("tcLoteRps")]
        public tcLoteRps[] Items;
    }
}
