/*
 * Static helpers for Telerik RadGrid pages: building page-size choices, loading those choices into
 * the pager's page-size combo box, reading a boolean column filter as "1" or "0", relabelling
 * filter menu entries, and enabling or showing controls in a command item. GeneratePageSizeOptions
 * also sets the grid's PageSize to one of the values it returns. Its list can be passed to
 * SetPageSizes, which selects the combo entry equal to the table view's current page size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Web.UI;

namespace Flow.Common
{
    /// <summary>
    /// Grid Management Utilities for Flow 
    /// </summary>
    public static class GridExtend
    {
        public static List<int> GeneratePageSizeOptions(RadGrid RadGrid1, int maxItems, int pageSizeCount, int defaultItemIndex)
        {
            // Uses a rounding step of 10.
            return GeneratePageSizeOptions(RadGrid1, maxItems, pageSizeCount, defaultItemIndex, 10);
        }

        public static List<int> GeneratePageSizeOptions(RadGrid RadGrid1, int maxItems, int pageSizeCount, int defaultItemIndex, int roundTo)
        {
            // pageSizeCount must be at least 1, and defaultItemIndex must fall inside the list
            // about to be built. roundTo must be non-zero, because it is used as a divisor below
            // whenever the computed step exceeds it.
            if (pageSizeCount <= 0) { throw new ArgumentOutOfRangeException("pageSizeCount"); }
            if (defaultItemIndex >= pageSizeCount || defaultItemIndex < 0) { throw new ArgumentOutOfRangeException("defaultItem"); }

            List<int> pgSizes = new List<int>(pageSizeCount);

            // Values under 20 are raised to 20, so the last option is at least 20 and the step
            // below is computed from that value.
            maxItems = Math.Max(maxItems, 20);  //Always show at least 20

            //gn = ceiling{a/b} = floor{(a+b-1)/b}
            int roundToHalf = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(roundTo) / 2M));
            // Integer division gives the raw step: 100 items over 4 sizes gives 25, and 100 over 3
            // gives 33.
            int itemSize = maxItems / pageSizeCount;

            // A raw step smaller than roundTo is replaced by half of roundTo, rounded up. With the
            // minimum of 20 items and 5 sizes, the raw step of 4 becomes 5 and the list is 5, 10,
            // 15, 20.
            if (itemSize < roundTo)
            {
                itemSize = roundToHalf;
            }

            if (itemSize > roundTo)
            {
                // For roundTo 10, a remainder of 5 or more moves the step down to the value ending
                // in 5 (37 becomes 35, 25 stays 25), and a smaller remainder moves it down to the
                // multiple of 10 (33 becomes 30). A step exactly equal to roundTo is left
                // unchanged.
                if ((itemSize % roundTo) >= 5)
                {
                    itemSize = itemSize - ((itemSize % roundTo) - roundToHalf);
                }
                else
                {
                    itemSize = itemSize - (itemSize % roundTo);
                }
            }

            // Adds pageSizeCount - 1 multiples of the step, starting at one step; with 100 items
            // and 3 sizes this gives 30 and 60.
            for (int x=1; x<pageSizeCount; x++)
            {
                pgSizes.Add(itemSize * x);
            }
            //Last element always max
            pgSizes.Add(maxItems);

            // As a side effect, the grid's PageSize is set to the entry at defaultItemIndex. The
            // last entry is maxItems, so 100 items and 3 sizes yield 30, 60, 100; when the
            // multiples pass maxItems (20 items, 10 sizes), the list is not ascending.
            RadGrid1.PageSize = pgSizes[defaultItemIndex];

            return (pgSizes);
        }
        

        /// <summary>
        /// Updates the RadGrid pager element with a list of System defined list
        /// and the configured MasterClient PageSize. The page list will add 
        /// the master client size to the list and select it as the visible list
        /// so that users are always able to return to their default large size.
        /// </summary>
        /// <param name="item"></param>
        public static void SetPageSizes(GridPagerItem item, List<int> pageSizeList)
        {
            // A null or empty list falls back to 10, 20 and 50.
            if (pageSizeList == null || pageSizeList.Count == 0) 
            {
                pageSizeList = new List<int>(3);
                pageSizeList.Add(10);
                pageSizeList.Add(20);
                pageSizeList.Add(50);
            }
            
            // If FindControl returns null, the cast yields null and the Items call throws
            // NullReferenceException; a control of another type makes the cast throw
            // InvalidCastException.
            RadComboBox _combo = (RadComboBox)item.FindControl("PageSizeComboBox");
            // The existing entries are cleared, so this list replaces what the pager already held
            // instead of adding to it.
            _combo.Items.Clear();

            String _itm = "";
            String _size = item.OwnerTableView.PageSize.ToString();
            foreach (Int32 _pgsize in pageSizeList)
            {
                _itm = Convert.ToString(_pgsize);
                _combo.Items.Add(new RadComboBoxItem(_itm));
                // Each new entry is tagged with the owning table view's client ID. FindItemByText
                // returns the first item with that text, so with duplicate sizes the attribute
                // goes on the first copy again.
                _combo.FindItemByText(_itm).Attributes.Add("ownerTableViewId", item.OwnerTableView.ClientID);
            }

            // Only an entry whose text equals the current page size is selected; if the page size
            // is not in the list, no entry is marked as selected.
            RadComboBoxItem _fnd = _combo.FindItemByText(_size);
            if (_fnd != null) {_fnd.Selected = true;} 

        }

        /// <summary>
        /// Shortcut method to return a numeric string filter on bool types
        /// </summary>
        /// <param name="gi">GridItem Cell to search in</param>
        /// <param name="columnName">Column index to locate - Not using null checks for now!</param>
        /// <returns>0, 1, or empty</returns>
        public static string GetBoolFilterValue(GridItem gi, string columnName)
        {			
            // Lower-casing makes the match case-insensitive, so "True" and "TRUE" both give "1";
            // any other text, including an empty filter, gives "".
            switch (gi.OwnerTableView.GetColumn(columnName).CurrentFilterValue.ToLower())
            {
                case "true":
                    return "1";					
                case "false":
                    return "0";					
                default:
                    return "";
            }
        }

        /// <summary>
        /// Renaming some of the more obnoxious filter text
        /// </summary>
        /// <param name="RadGrid1"></param>
        public static void SetFilterOptionNames(RadGrid RadGrid1)
        {
            // Only top-level menu items are renamed, matched by their current text; running this
            // again changes nothing, because the new labels match no case.
            GridFilterMenu menu = RadGrid1.FilterMenu;
            foreach (RadMenuItem item in menu.Items)
            {
                switch (item.Text)
                {
                    case "StartsWith":
                        item.Text = "Starts With";
                        break;
                    case "EndsWith":
                        item.Text = "Ends With";
                        break;
                    case "NoFilter":
                        item.Text = "Remove Filter";
                        break;
                    case "EqualTo":
                        item.Text = "Exact Match";
                        break;
                    case "NotEqualTo":
                        item.Text = "Not This";
                        break;
                    case "GreaterThan":
                        item.Text = "More Than";
                        break;
                    case "LessThan":
                        item.Text = "Less Than";
                        break;
                    case "GreaterThanOrEqualTo":
                        item.Text = "More Than or Equals";
                        break;
                    case "LessThanOrEqualTo":
                        item.Text = "Less Than or Equals";
                        break;
                    default:
                        break;
                }
            }
        }

        public static void EnableCommandItemWebControl(GridCommandItem ci, String controlName, Boolean enabled = true, Boolean visible = true)
        {
            if (ci != null)
            {
                System.Web.UI.Control fnd = ci.FindControl(controlName);
                if (fnd != null)
                {
                    // Visibility is applied before the type check, so a control that is found but
                    // is not a WebControl is still hidden or shown before the ArgumentException is
                    // thrown. A null command item or a missing control is ignored without error.
                    fnd.Visible = visible;
                    System.Web.UI.WebControls.WebControl ctl = fnd as System.Web.UI.WebControls.WebControl;
                    if (ctl != null)
                    {
                        ctl.Enabled = enabled;
                    }
                    else
                    {
                        throw new System.ArgumentException("The control could not be converted to a WebControl.", controlName);
                    }
                }
            }
        }
    }
}
