/*
 * Maps a catalog item's type to a relative image path for WPF bindings. Convert unboxes the bound
 * ItemTypeEnum and switches over it, and ConvertBack never writes a value back.
 */
using System;
using System.Windows.Data;
using SqlMiM.ReportingServices.SqlRs;

namespace SqlMiM.ReportingServices.Converters
{
    public class CatalogTypeIconConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source returns Binding.DoNothing, which leaves the target's current value in
            // place instead of clearing the image.
            if (value == null) return Binding.DoNothing;

            // This is an unboxing cast, so a bound value that is neither this enum nor its
            // underlying integer type throws here rather than reaching the error image.
            ItemTypeEnum valueItem = (ItemTypeEnum)value;

            switch (valueItem)
            {
                case ItemTypeEnum.DataSource: return "/Images/database_gear.png";
                case ItemTypeEnum.Folder: return "/Images/folder.png";
                case ItemTypeEnum.Report: return "/Images/report.png";
                case ItemTypeEnum.LinkedReport: return "/Images/report_link.png";
                case ItemTypeEnum.Model: return "/Images/chart_organisation.png";
                case ItemTypeEnum.Resource: return "/Images/cog.png";
                // Unknown and any unlisted value both get the same error image.
                case ItemTypeEnum.Unknown: return "/Images/error.png";
                default: return "/Images/error.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }
}
