namespace SqlMiM.ReportingServices.Core
{
    /// <summary>
    /// How exporting or importing one catalog item ended.
    /// </summary>
    public enum ResultWarningType
    {
        Completed,
        IOException,
        WebException,
        SoapException,
        Exception,
        NoDataFound,
        ItemAlreadyExists,
        DataSourcePasswordMustBeSupplied
    }
}
