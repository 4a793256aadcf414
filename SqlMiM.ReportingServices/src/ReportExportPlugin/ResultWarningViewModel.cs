/*
 * Presents one export result warning, together with the kind of catalog item it concerns, for
 * display in a WPF view. Every property setter raises a change notification. Setting Type or
 * CatalogItemType also picks an image path for the matching icon property, so the view gets both
 * the value and its icon. The parameterised constructor fills every property from a ResultWarning;
 * the empty constructor leaves both icons null until Type and CatalogItemType are assigned.
 */
using System;
using System.IO;
using System.Web.Services;
using System.Windows;
using MvvmFoundation.Wpf;
using SqlMiM.ReportingServices.Core;
using SqlMiM.ReportingServices.SqlRs;

namespace SqlMiM.ReportingServices.ReportExportPlugin
{
    public class ResultWarningViewModel : ObservableObject
    {
        #region Private Fields
        private ItemTypeEnum catalogItemType;
        private ResultWarning warning;
        private ResultWarningType type;
        private string message;
        #endregion

        #region Public Properties and Fields

        public ResultWarningViewModel()
        {
        }

        public ResultWarningViewModel(ResultWarning warning, ItemTypeEnum itemType)
        {
            this.Warning = warning;
            // Setting Type here also sets IconResult through setIconResult.
            this.Type = warning.Type;
            this.Message = warning.Message;
            // CatalogItemType is assigned last, and its setter sets IconCatalog.
            this.CatalogItemType = itemType;
        }

        public ItemTypeEnum CatalogItemType
        {
            get { return catalogItemType; }
            set
            {
                catalogItemType = value;
                RaisePropertyChanged("CatalogItemType");
                setIconCatalog();
            }
        }
        public ResultWarning Warning
        {
            get { return warning; }
            set
            {
                warning = value;
                RaisePropertyChanged("Warning");
            }
        }
        public ResultWarningType Type
        {
            get { return type; }
            set
            {
                type = value;
                RaisePropertyChanged("Type");
                setIconResult();
            }
        }
        /// <summary>
        /// Maps the outcome to an icon. Completed gets the accept image and the four exception
        /// kinds get the cancel image. NoDataFound, ItemAlreadyExists and
        /// DataSourcePasswordMustBeSupplied get the error image, and any other value falls back to
        /// cancel.
        /// </summary>
        private void setIconResult()
        {
            switch (type)
            {
                case ResultWarningType.Completed:
                    IconResult = @"/Images/accept.png";
                    break;

                case ResultWarningType.IOException:
                case ResultWarningType.WebException:
                case ResultWarningType.SoapException:
                case ResultWarningType.Exception:
                    IconResult = @"/Images/cancel.png";
                    break;

                case ResultWarningType.NoDataFound:
                case ResultWarningType.ItemAlreadyExists:
                case ResultWarningType.DataSourcePasswordMustBeSupplied:
                    IconResult = @"/Images/error.png";
                    break;

                default:
                    IconResult = @"/Images/cancel.png";
                    break;
            }
        }

        /// <summary>
        /// Each listed item type gets its own image. Unknown and any unlisted type fall back to the
        /// error image.
        /// </summary>
        private void setIconCatalog()
        {
            switch (CatalogItemType)
            {
                case ItemTypeEnum.DataSource:
                    IconCatalog = @"/Images/database_gear.png";
                    break;
                case ItemTypeEnum.Folder:
                    IconCatalog = @"/Images/folder.png";
                    break;
                case ItemTypeEnum.Report:
                    IconCatalog = @"/Images/report.png";
                    break;
                case ItemTypeEnum.LinkedReport:
                    IconCatalog = @"/Images/report_link.png";
                    break;
                case ItemTypeEnum.Model:
                    IconCatalog = @"/Images/chart_organisation.png";
                    break;
                case ItemTypeEnum.Resource:
                    IconCatalog = @"/Images/cog.png";
                    break;
                case ItemTypeEnum.Unknown:
                default:
                    IconCatalog = @"/Images/error.png";
                    break;
            }
        }
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged("Message");
            }
        }

        /// <summary>
        /// Writing this public field directly skips the notification raised by IconCatalog, so a
        /// bound view would not refresh.
        /// </summary>
        public string iconCatalog;
        public string IconCatalog
        {
            get { return iconCatalog; }
            set
            {
                iconCatalog = value;
                RaisePropertyChanged("IconCatalog");
            }

        }

        /// <summary>
        /// Like iconCatalog, assign this through IconResult so the view is notified.
        /// </summary>
        public string iconResult;
        public string IconResult
        {
            get { return iconResult; }
            set
            {
                iconResult = value;
                RaisePropertyChanged("IconResult");
            }

        }
        #endregion
    }
}
