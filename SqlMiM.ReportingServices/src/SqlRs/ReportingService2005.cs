/*
 * Calls the Reporting Services SOAP endpoint through SoapHttpClientProtocol. Each public method
 * passes its arguments to Invoke under the web method's name and casts the values that come back.
 * The attributes fix the SOAPAction, the wrapped literal message shape and the XML names. The data
 * types below carry the same namespace, so the XmlSerializer reads and writes them as the
 * service's elements. Url starts from the settings, and callers set it and Credentials before
 * calling.
 */
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SqlMiM.ReportingServices.SqlRs
{
    /// <summary>
    /// Proxy of the Reporting Services 2005 web service (ReportService2005.asmx), with the web
    /// methods this program calls.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ReportingService2005Soap", Namespace = Ns)]
    public class ReportingService2005 : SoapHttpClientProtocol
    {
        /// <summary>
        /// One namespace serves the binding, every SOAPAction, the request and response wrappers
        /// and all data types; the server matches on it, so a change here breaks every call.
        /// </summary>
        internal const string Ns = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        public ReportingService2005()
        {
            // Only a default: the import view model overwrites Url with the address the user gave.
            Url = Properties.Settings.Default.SqlMiM_ReportingServices_SqlRs_ReportingService2005;
        }

        /// <summary>
        /// Wrapped means the arguments travel as child elements of a ListChildren element and the
        /// answer comes back inside ListChildrenResponse; the XmlArray name matches the
        /// CatalogItems element of that answer.
        /// </summary>
        [SoapDocumentMethod(Ns + "/ListChildren", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("CatalogItems")]
        public CatalogItem[] ListChildren(string Item, bool Recursive)
        {
            // Invoke returns the return value first, then any out values; Recursive is passed on
            // as given.
            return (CatalogItem[])Invoke("ListChildren", new object[] { Item, Recursive })[0];
        }

        [SoapDocumentMethod(Ns + "/GetReportDefinition", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Definition", DataType = "base64Binary")]
        public byte[] GetReportDefinition(string Report)
        {
            // The Definition element arrives as base64 text that the serializer turns into the raw
            // file bytes.
            return (byte[])Invoke("GetReportDefinition", new object[] { Report })[0];
        }

        [SoapDocumentMethod(Ns + "/GetModelDefinition", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Definition", DataType = "base64Binary")]
        public byte[] GetModelDefinition(string Model)
        {
            return (byte[])Invoke("GetModelDefinition", new object[] { Model })[0];
        }

        [SoapDocumentMethod(Ns + "/GetResourceContents", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Contents", DataType = "base64Binary")]
        public byte[] GetResourceContents(string Resource, out string MimeType)
        {
            // The answer holds two values: index 0 is the return value Contents and index 1 is the
            // out parameter MimeType, following the method's signature.
            object[] results = Invoke("GetResourceContents", new object[] { Resource });
            MimeType = (string)results[1];
            return (byte[])results[0];
        }

        [SoapDocumentMethod(Ns + "/GetDataSourceContents", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Definition")]
        public DataSourceDefinition GetDataSourceContents(string DataSource)
        {
            // The Definition element is read into a DataSourceDefinition whose properties match
            // its child elements.
            return (DataSourceDefinition)Invoke("GetDataSourceContents", new object[] { DataSource })[0];
        }

        [SoapDocumentMethod(Ns + "/CreateFolder", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateFolder(string Folder, string Parent, Property[] Properties)
        {
            // Nothing comes back on success; a SOAP fault from the server surfaces as a
            // SoapException thrown by Invoke.
            Invoke("CreateFolder", new object[] { Folder, Parent, Properties });
        }

        [SoapDocumentMethod(Ns + "/CreateReport", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateReport(string Report, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties)
        {
            // The object array must list the arguments in parameter order, because Invoke maps
            // them by position.
            Invoke("CreateReport", new object[] { Report, Parent, Overwrite, Definition, Properties });
        }

        [SoapDocumentMethod(Ns + "/CreateModel", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateModel(string Model, string Parent, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties)
        {
            // Unlike the other create methods, CreateModel takes no Overwrite flag.
            Invoke("CreateModel", new object[] { Model, Parent, Definition, Properties });
        }

        [SoapDocumentMethod(Ns + "/CreateResource", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateResource(string Resource, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Contents, string MimeType, Property[] Properties)
        {
            Invoke("CreateResource", new object[] { Resource, Parent, Overwrite, Contents, MimeType, Properties });
        }

        [SoapDocumentMethod(Ns + "/CreateDataSource", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateDataSource(string DataSource, string Parent, bool Overwrite, DataSourceDefinition Definition, Property[] Properties)
        {
            Invoke("CreateDataSource", new object[] { DataSource, Parent, Overwrite, Definition, Properties });
        }
    }

    /// <summary>
    /// The serializer writes and reads these members by name, so each must keep the service's
    /// spelling; their numeric values never travel.
    /// </summary>
    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum ItemTypeEnum
    {
        Unknown,
        Folder,
        Report,
        Resource,
        LinkedReport,
        DataSource,
        Model
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class CatalogItem
    {
        /// <summary>
        /// Only these three fields are read; the serializer ignores any other elements of a catalog
        /// item in the answer.
        /// </summary>
        public string Name { get; set; }
        public string Path { get; set; }
        public ItemTypeEnum Type { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum CredentialRetrievalEnum
    {
        Prompt,
        Store,
        Integrated,
        None
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    [XmlRoot(Namespace = ReportingService2005.Ns)]
    public class DataSourceDefinition
    {
        public string Extension { get; set; }
        public string ConnectString { get; set; }
        /// <summary>
        /// A definition that never sets this holds Prompt, the member with value 0.
        /// </summary>
        public CredentialRetrievalEnum CredentialRetrieval { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>An item property; this program sets none.</summary>
    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Property
    {
    }

    /// <summary>A role assignment; this program only names the type.</summary>
    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Policy
    {
    }
}
