/*
 * Wraps a report server catalog item for a tree view with a three-state check box. Setting
 * IsChecked pushes a definite true or false down through Childrens recursively, and every change
 * raises a notification. A null (indeterminate) value stays on the node itself. VerifyCheckState
 * works out a node's state from its children, and SetIsChecked calls it on the parent only when
 * asked to update the parent.
 */
using System.Collections.ObjectModel;
using MvvmFoundation.Wpf;
using SqlMiM.ReportingServices.SqlRs;

namespace SqlMiM.ReportingServices.ReportExportPlugin
{
    public class CatalogItemViewModel : ObservableObject
    {
        #region Private Fields

        private CatalogItem item;
        /// <summary>
        /// Null until assigned from outside, because the constructor does not create it;
        /// SetIsChecked skips its loop while this is null.
        /// </summary>
        private ObservableCollection<CatalogItemViewModel> childrens;
        private CatalogItemViewModel parent;

        private string name;
        private string path;
        private ItemTypeEnum type;

        #endregion

        #region Public Properties


        public CatalogItem Item
        {
            get { return item; }
            set { item = value; }
        }

        public ObservableCollection<CatalogItemViewModel> Childrens
        {
            get { return childrens; }
            set { childrens = value; }
        }

        public CatalogItemViewModel Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public ItemTypeEnum Type
        {
            get { return type; }
            set { type = value; }
        }

        private bool? isChecked = false;
        public bool? IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                SetIsChecked(value, true, false);
            }
        }

        /// <summary>
        /// Returning early on an unchanged value stops repeated notifications and ends the
        /// recursion at nodes already in the requested state.
        /// </summary>
        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == isChecked) return;

            isChecked = value;

            if (updateChildren && isChecked.HasValue)
            {
                if (childrens != null)
                {

                    foreach (CatalogItemViewModel child in childrens)
                        child.SetIsChecked(isChecked, true /* updateChildren */, false /* updateParent */);
                }
            }

            if (updateParent && parent != null)
                parent.VerifyCheckState();

            RaisePropertyChanged("IsChecked");
        }

        /// <summary>
        /// Collapses the children's states into one: all true gives true, all false gives false,
        /// and a mix such as true, true, false gives null. With no children the state stays null.
        /// The result is set without propagating in either direction.
        /// </summary>
        void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < Childrens.Count; ++i)
            {
                bool? current = Childrens[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            SetIsChecked(state, false, false);
        }

        #endregion

        /// <summary>
        /// Name, path and type are copied from the item once, so later changes to the item do not
        /// show here.
        /// </summary>
        public CatalogItemViewModel(CatalogItem item)
        {
            this.item = item;
            name = item.Name;
            path = item.Path;
            type = item.Type;
        }
    }
}
