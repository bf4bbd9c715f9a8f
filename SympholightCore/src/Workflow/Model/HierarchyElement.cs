/*
 * Holds how one item is placed and shown in a category hierarchy: category and subcategory names,
 * two sort orders, tooltip text and three display flags, all fixed at construction. Only the
 * display name can change later. Its setter raises DisplayNameChanged with the old and new text.
 * The copy constructor copies every value from another element, but it does not copy that
 * element's event subscribers.
 */
using System;

using Torverex.Contracts.Internal.EventArgs;

namespace SympholightCore.Workflow.Model {
    public class HierarchyElement {
        public HierarchyElement(string category, string subCategory, int categorySortOder, int blockSortOrder, string itemDisplayName, string tooltipText,
                                bool isVisible = true, bool showCheckBoxOnLeafItem = true, bool showSubHeaderOnlyInTemplateMode = false) {
            Category = category;
            SubCategory = subCategory;
            CategorySortOrder = categorySortOder;
            BlockSortOrder = blockSortOrder;
            // The name goes through the setter here, but nothing can have subscribed yet, so no
            // event fires. A null itemDisplayName leaves the name null.
            DisplayName = itemDisplayName;
            ToolTip = tooltipText;
            ShowCheckBoxOnLeafItem = showCheckBoxOnLeafItem;
            ShowSubHeaderOnlyInTemplateMode = showSubHeaderOnlyInTemplateMode;
            IsVisible = isVisible;
        }

        public HierarchyElement(HierarchyElement other) {
            Category = other.Category;
            SubCategory = other.SubCategory;
            DisplayName = other.DisplayName;
            CategorySortOrder = other.CategorySortOrder;
            BlockSortOrder = other.BlockSortOrder;
            ToolTip = other.ToolTip;
            ShowCheckBoxOnLeafItem = other.ShowCheckBoxOnLeafItem;
            IsVisible = other.IsVisible;
            ShowSubHeaderOnlyInTemplateMode = other.ShowSubHeaderOnlyInTemplateMode;
        }

        public string ToolTip { get; }

        public bool IsVisible { get; }

        public bool ShowSubHeaderOnlyInTemplateMode { get; }

        public bool ShowCheckBoxOnLeafItem { get; }

        public string DisplayName {
            get => _displayName;
            set {
                // Null is ignored, so a name cannot be cleared once set. Assigning an equal string
                // raises nothing. Going from "A" to "B" raises the event with old "A" and new "B".
                if (value != null & value != _displayName) {
                    var oldValue = _displayName;
                    _displayName = value;
                    DisplayNameChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldValue, _displayName));
                }
            }
        }

        public string Category { get; }

        public string SubCategory { get; }

        public int CategorySortOrder { get; }

        public int BlockSortOrder { get; }

        public event EventHandler<ValueChangedEventArgs<string>> DisplayNameChanged;

        private string _displayName;
    }
}
