/*
 * Answers name and property lookups for an action pad, and keeps two observable lists of action
 * objects in step with the design-time content. Each lookup scans every runtime content instance.
 * It matches the caller's name against a key: the design-time identifier when a design-time object
 * with the same ID exists, otherwise the runtime display name. One list holds sequence action
 * objects and the other holds solid-color-effect action objects; each keeps an entry with a null
 * spec at its end. OnDesignTimeContentElementsChanged updates both lists and then raises
 * ApRefreshProperty. Tab page names come from whatever handler is attached to ApGetTabpageName,
 * and are empty when no handler is attached.
 */
using Torverex.Content.Model.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Torverex.Content.ActionPad;
using Torverex.Content.ActionPad.Controls;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;

namespace SympholightCore.ActionPad
{
    public sealed class ActionPadLibrary : IActionPadPropertyControl, IActionPadHandler
    {
        /// <summary>
        /// Backing store for ActionObjects; only this class adds, moves or removes entries, and
        /// callers see the changes through the read-only wrapper.
        /// </summary>
        private readonly ObservableCollection<ApActionObject> _actionObjects = new ObservableCollection<ApActionObject>();

        /// <summary>
        /// A live read-only view over _actionObjects, so collection-changed notifications reach
        /// anyone bound to it.
        /// </summary>
        internal ReadOnlyObservableCollection<ApActionObject> ActionObjects { get; }

        public DesignTimeContent DesignTimeContent { get; }

        /// <summary>
        /// Raised once at the end of every design-time element change, after both action object
        /// lists have been updated.
        /// </summary>
        public event EventHandler ApRefreshProperty;
        /// <summary>
        /// A handler answers a tab page lookup by setting TabpageName on the event args;
        /// FireApGetTabpageName reads that value back after the handlers have run.
        /// </summary>
        public event EventHandler<ApGetTabpageNameEventArgs> ApGetTabpageName;

        public RuntimeContent RunTimeContent { get; }

        private readonly ObservableCollection<ColorActionObject> _colorActionObjects =
            new ObservableCollection<ColorActionObject>();

        /// <summary>
        /// A live read-only view over _colorActionObjects, built in the constructor.
        /// </summary>
        public ReadOnlyObservableCollection<ColorActionObject> ColorActionObjects { get; }

        /// <summary>
        /// the absolute path of "Downloads" directory which
        /// stores all application exported pages
        /// </summary>
        public string ExportRootDirectory { get; }

        /// <summary>
        /// Property descriptors filled once by BuildWhiteListForTheme during construction; the list
        /// itself stays mutable for callers.
        /// </summary>
        public List<ContentObjectPropertyDescriptor> WhiteListForTheme { get; } = new List<ContentObjectPropertyDescriptor>();

        /// <summary>
        /// Each list starts with only its null-spec entry, and the handler is attached after both
        /// content references are set, because the handler reads DesignTimeContent.Elements.
        /// </summary>
        internal ActionPadLibrary(DesignTimeContent designTimeContent, RuntimeContent runtimeContent, string exportRootDirectory)
        {
            ExportRootDirectory = exportRootDirectory;
            ActionObjects = new ReadOnlyObservableCollection<ApActionObject>(_actionObjects);
            // An entry with a null spec is kept at the end of this list; the Add branch of the
            // change handler relies on that position.
            _actionObjects.Add(new ApActionObject(null));

            ColorActionObjects = new ReadOnlyObservableCollection<ColorActionObject>(_colorActionObjects);
            _colorActionObjects.Add(new ColorActionObject(null));

            DesignTimeContent = designTimeContent;
            RunTimeContent = runtimeContent;

            DesignTimeContent.ElementsChanged += OnDesignTimeContentElementsChanged;
            BuildWhiteListForTheme();
        }

        #region IActionPadPropertyControl Members

        /// <summary>
        /// Returns the type identifier of the first runtime instance whose key equals name, or ""
        /// when none matches. Empty keys are skipped, so an empty name never matches.
        /// </summary>
        public string GetCategoryType(string name)
        {
            var ret = "";

            foreach (var runtimeContentObject in RunTimeContent.GetAllInstances())
            {
                var dispName = runtimeContentObject.GetPropertyValue(BaseContentClass.PropertyDisplayName);
                var designContentObject = DesignTimeContent.Find(runtimeContentObject.ID);
                if (designContentObject != null)
                {
                    dispName = designContentObject.GetPropertyValue(BaseContentClass.PropertyIdentifier);
                }

                if (!string.IsNullOrEmpty(dispName) && dispName == name)
                {
                    ret = runtimeContentObject.Type.Identifier;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same matching as GetCategoryType, but returns the matching instance's ID as a string, or
        /// "" when nothing matches.
        /// </summary>
        public string GetCategoryGuid(string name)
        {
            var ret = "";

            foreach (var runtimeContentObject in RunTimeContent.GetAllInstances())
            {
                var dispName = runtimeContentObject.GetPropertyValue(BaseContentClass.PropertyDisplayName);
                var designContentObject = DesignTimeContent.Find(runtimeContentObject.ID);
                if (designContentObject != null)
                {
                    dispName = designContentObject.GetPropertyValue(BaseContentClass.PropertyIdentifier);
                }

                if (!string.IsNullOrEmpty(dispName) && dispName == name)
                {
                    ret = runtimeContentObject.ID.ToString();
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Finds published properties whose descriptor equals propertyDescriptor and which have a
        /// non-empty display name, on instances whose key equals categoryName. The outer loop never
        /// breaks, so if several instances match, the text value comes from the last one that has
        /// such a property.
        /// </summary>
        public string GetPropertyValue(string categoryName, ContentObjectPropertyDescriptor propertyDescriptor)
        {
            var ret = "";

            foreach (var runtimeContentObject in RunTimeContent.GetAllInstances())
            {
                var dispName = runtimeContentObject.GetPropertyValue(BaseContentClass.PropertyDisplayName);
                var designContentObject = DesignTimeContent.Find(runtimeContentObject.ID);
                if (designContentObject != null)
                {
                    dispName = designContentObject.GetPropertyValue(BaseContentClass.PropertyIdentifier);
                }

                // Instances with no properties are skipped before the property filter runs.
                if (!string.IsNullOrEmpty(dispName) && dispName == categoryName && runtimeContentObject.Properties.Count > 0)
                {
                    foreach (var runtimeProperty in runtimeContentObject.Properties
                        .Where(property => property.Description.HasAttribute(ContentObjectPropertyPublishedAttribute.AttributeID))
                        .Where(property => !string.IsNullOrEmpty(property.Description.DisplayName) && property.Description == propertyDescriptor))
                    {
                        // Only the first matching property of this instance is taken; the break
                        // leaves the inner loop but the scan of instances goes on.
                        ret = runtimeProperty.GetTextValue();
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the same instance matching as the descriptor overload, but picks the property by
        /// display name; as there, a later matching instance overwrites an earlier result.
        /// </summary>
        public string GetPropertyValue(string categoryName, string propertyName)
        {
            var ret = "";

            foreach (var runtimeContentObject in RunTimeContent.GetAllInstances())
            {
                var dispName = runtimeContentObject.GetPropertyValue(BaseContentClass.PropertyDisplayName);
                var designContentObject = DesignTimeContent.Find(runtimeContentObject.ID);
                if (designContentObject != null)
                {
                    dispName = designContentObject.GetPropertyValue(BaseContentClass.PropertyIdentifier);
                }

                if (!string.IsNullOrEmpty(dispName) && dispName == categoryName && runtimeContentObject.Properties.Count > 0)
                {
                    foreach (var runtimeProperty in runtimeContentObject.Properties
                        .Where(property => property.Description.HasAttribute(ContentObjectPropertyPublishedAttribute.AttributeID))
                        .Where(property => !string.IsNullOrEmpty(property.Description.DisplayName) && property.Description.DisplayName == propertyName))
                    {
                        ret = runtimeProperty.GetTextValue();
                        break;
                    }
                }
            }

            // Player position is held in milliseconds and shown as minutes:seconds. For example,
            // 125000 becomes "02:05", and 3725000 becomes "62:05" because minutes are not wrapped
            // into hours. When no property matched, ret stays empty.
            if (!string.IsNullOrEmpty(ret) && Sequence.PropertyPlayerPosition.DisplayName == propertyName)
            {
                // Convert.ToInt32 throws if the stored text is not an integer or does not fit in
                // an Int32.
                var tSpan = TimeSpan.FromMilliseconds(Convert.ToInt32(ret, CultureInfo.InvariantCulture));
                ret =
                    $"{(int)tSpan.TotalMinutes:D2}:{tSpan.Seconds:D2}";
            }

            return ret;
        }

        /// <summary>
        /// Returns the identifier of the matching published property rather than its value; the
        /// last matching instance wins, and the result is "" when nothing matches.
        /// </summary>
        public string GetPropertyIdentifer(string categoryName, string propertyName)
        {
            var ret = "";

            foreach (var runtimeContentObject in RunTimeContent.GetAllInstances())
            {
                var dispName = runtimeContentObject.GetPropertyValue(BaseContentClass.PropertyDisplayName);
                var designContentObject = DesignTimeContent.Find(runtimeContentObject.ID);
                if (designContentObject != null)
                {
                    dispName = designContentObject.GetPropertyValue(BaseContentClass.PropertyIdentifier);
                }

                if (!string.IsNullOrEmpty(dispName) && dispName == categoryName && runtimeContentObject.Properties.Count > 0)
                {
                    foreach (var runtimeProperty in runtimeContentObject.Properties
                        .Where(property => property.Description.HasAttribute(ContentObjectPropertyPublishedAttribute.AttributeID))
                        .Where(property => !string.IsNullOrEmpty(property.Description.DisplayName) && property.Description.DisplayName == propertyName))
                    {
                        ret = runtimeProperty.Description.Identifier;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// An empty name returns "" without asking handlers; otherwise the lookup is passed on with
        /// an empty tab ID.
        /// </summary>
        public string GetTabpageNamebyAbsolute(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }

            return FireApGetTabpageName("OnGetTabpageNamebyAbsolute", name, "");
        }

        /// <summary>
        /// Accepts names shaped like a page path. For example, "Page/3" with tabId "t1" becomes
        /// GetTabpageNamebyType("3", "t1"). A bare "page", or any first segment other than "page",
        /// gives an empty string, and "page/3/x" still uses "3".
        /// </summary>
        public string GetTabpageName(string name, string tabId)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var nsplit = name.Split('/');
                if (nsplit.Length > 1 && string.Compare(nsplit[0], "page", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return GetTabpageNamebyType(nsplit[1], tabId);
                }
            }

            return string.Empty;
        }

        public string GetTabpageNamebyType(string name, string tabId)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            // The first argument tells the handler which kind of lookup is being asked for; the
            // three tab page methods each pass their own value.
            return FireApGetTabpageName("OnGetTabpageName", name, tabId);
        }

        public string GetTabpageNamebyRelative(string name, string tabId)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }

            return FireApGetTabpageName("OnGetTabpageNamebyRelative", name, tabId);
        }

        /// <summary>
        /// True as soon as one instance whose key equals categoryName has a published property with
        /// that display name; otherwise false. GetAllInstances is called on every iteration, both
        /// for the count and for the indexer.
        /// </summary>
        public bool IsRuntimeProperty(string categoryName, string propertyName)
        {
            var ret = false;

            for (var i = 0; i < RunTimeContent.GetAllInstances().Count; i++)
            {
                var runtimeContentObject = RunTimeContent.GetAllInstances()[i];
                var dispName = runtimeContentObject.GetPropertyValue(BaseContentClass.PropertyDisplayName);
                var designContentObject = DesignTimeContent.Find(runtimeContentObject.ID);
                if (designContentObject != null)
                {
                    dispName = designContentObject.GetPropertyValue(BaseContentClass.PropertyIdentifier);
                }

                if (!string.IsNullOrEmpty(dispName) && dispName == categoryName && runtimeContentObject.Properties.Count > 0)
                {
                    if (runtimeContentObject.Properties
                        .Where(property => property.Description.HasAttribute(ContentObjectPropertyPublishedAttribute.AttributeID))
                        .Any(property => !string.IsNullOrEmpty(property.Description.DisplayName) && property.Description.DisplayName == propertyName))
                    {
                        ret = true;
                        break;
                    }
                }
            }

            return ret;
        }

        ColorActionObject IActionPadPropertyControl.GetColorActionObject(string name)
        {
            // Matches the spec ID in its string form. The null-spec entry is skipped, and an empty
            // or null name gives null.
            var ret = ColorActionObjects.FirstOrDefault(ao => !string.IsNullOrEmpty(name) && ao.Spec != null && name == ao.Spec.ID.ToString());
            return ret;
        }

        #endregion IActionPadPropertyControl Members

        #region Private Methods

        /// <summary>
        /// Copying the delegate to a local means the null check and the call use the same handler
        /// list. With several handlers, all share one args object, so the last value set for
        /// TabpageName is returned.
        /// </summary>
        private string FireApGetTabpageName(string funcName, string pageNumber, string tabId)
        {
            var eh = ApGetTabpageName;
            if (eh != null)
            {
                var evargs = new ApGetTabpageNameEventArgs(funcName, pageNumber, tabId);
                eh(this, evargs);
                return evargs.TabpageName;
            }

            return string.Empty;
        }

        private void FireApRefreshProperty()
        {
            ApRefreshProperty?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps both action object lists in step with the design-time elements: Add appends,
        /// Remove deletes the matching entries, and every other action rebuilds both lists.
        /// </summary>
        private void OnDesignTimeContentElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // designTimeContentObject moved to new runtimeContent instance 
                    // insert action object at the right position
                    int prevAos = _actionObjects.Count - 1;
                    // prevAos and prevColor are the indexes of the null-spec entries, which sit
                    // last before anything is appended.
                    int prevColor = _colorActionObjects.Count - 1;

                    // The two checks are independent, so an object whose class is a kind of both
                    // Sequence and a solid color effect gets an entry in each list.
                    foreach (DesignTimeContentObject designTimeContentObject in e.NewItems)
                    {
                        var designTimeContentObjectClass = designTimeContentObject.Type.ContentClass;
                        if (designTimeContentObjectClass.IsKindOf(Sequence.Class))
                        {
                            _actionObjects.Add(new ApActionObject(designTimeContentObject));
                        }

                        if (designTimeContentObjectClass.IsKindOf(SolidColorEffect.Class1D) ||
                            designTimeContentObjectClass.IsKindOf(SolidColorEffect.Class2D) ||
                            designTimeContentObjectClass.IsKindOf(SolidColorEffect.Class3D))
                        {
                            _colorActionObjects.Add(new ColorActionObject(designTimeContentObject));
                        }
                    }

                    int aoIndex = _actionObjects.Count - 1;
                    int colorIndex = _colorActionObjects.Count - 1;

                    // Moves the null-spec entry back to the end. Example: [A, B, null] gives
                    // prevAos 2; adding C makes [A, B, null, C] and aoIndex 3; Move(2, 3) yields
                    // [A, B, C, null]. When nothing was appended the indexes are equal and no move
                    // happens.
                    if (prevAos != aoIndex)
                    {
                        _actionObjects.Move(prevAos, aoIndex);
                    }

                    if (prevColor != colorIndex)
                    {
                        _colorActionObjects.Move(prevColor, colorIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // designTimeContentObject deleted, remove the corresponding actionOjbect.
                    ApActionObject ao;
                    // For each removed object, each list is scanned to its end, so the last entry
                    // whose spec is that object is the one removed. At most one entry per list is
                    // removed for each old item.
                    foreach (DesignTimeContentObject designTimeContentObject in e.OldItems)
                    {
                        ao = null;
                        foreach (var actionObject in _actionObjects)
                        {
                            if (actionObject.Spec == designTimeContentObject)
                            {
                                ao = actionObject;
                            }
                        }

                        if (ao != null)
                        {
                            _actionObjects.Remove(ao);
                        }

                        // ao is declared as ApActionObject, so the assignment below compiles only
                        // because ColorActionObject converts to that type.
                        ao = null;
                        foreach (var colorAo in _colorActionObjects)
                        {
                            if (colorAo.Spec == designTimeContentObject)
                            {
                                ao = colorAo;
                            }
                        }

                        if (ao != null)
                        {
                            // The cast holds because ao was reset above and then only
                            // assigned from _colorActionObjects.
                            _colorActionObjects.Remove((ColorActionObject)ao);
                        }
                    }
                    break;
                // These actions give no reliable item positions, so both lists are cleared and
                // rebuilt in DesignTimeContent.Elements order with new action objects. Subscribers
                // see a clear followed by one add per entry.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    // rebuild the entire collection
                    _actionObjects.Clear();
                    _colorActionObjects.Clear();
                    foreach (var designTimeContentObject in DesignTimeContent.Elements)
                    {
                        var designTimeContentObjectClass = designTimeContentObject.Type.ContentClass;
                        if (designTimeContentObjectClass.IsKindOf(Sequence.Class))
                        {
                            _actionObjects.Add(new ApActionObject(designTimeContentObject));
                        }

                        if (designTimeContentObjectClass.IsKindOf(SolidColorEffect.Class1D) ||
                            designTimeContentObjectClass.IsKindOf(SolidColorEffect.Class2D) ||
                            designTimeContentObjectClass.IsKindOf(SolidColorEffect.Class3D))
                        {
                            _colorActionObjects.Add(new ColorActionObject(designTimeContentObject));
                        }
                    }
                    // The null-spec entries are appended last to restore the position the Add
                    // branch expects.
                    _actionObjects.Add(new ApActionObject(null));
                    _colorActionObjects.Add(new ColorActionObject(null));
                    break;
            }

            // Raised after every change action, even when neither list changed, for example when
            // the added objects match neither class check.
            FireApRefreshProperty();
        }

        /// <summary>
        /// Appends theme-relevant property descriptors in a fixed order. It does not check for
        /// duplicates, so calling it again would add every descriptor a second time.
        /// </summary>
        private void BuildWhiteListForTheme()
        {
            // WhiteList for ApTab
            WhiteListForTheme.Add(ApTab.PropertyTextColor);
            WhiteListForTheme.Add(ApTab.PropertyTextColorHover);
            WhiteListForTheme.Add(ApTab.PropertyTextColorInactive);
            WhiteListForTheme.Add(ApTab.PropertyPageBackgroundColorActive);
            WhiteListForTheme.Add(ApTab.PropertyPageBackgroundColorHover);
            WhiteListForTheme.Add(ApTab.PropertyPageBackgroundColorInactive);
            WhiteListForTheme.Add(ApTab.PropertyPageIcon);

            // WhiteList for ApBackground
            WhiteListForTheme.Add(ApTab.PropertyBackground);
            WhiteListForTheme.Add(ApTab.PropertyBackgroundImage);
            WhiteListForTheme.Add(ApTab.PropertyBackgroundImageHAlign);
            WhiteListForTheme.Add(ApTab.PropertyBackgroundImageStyle);
            WhiteListForTheme.Add(ApTab.PropertyBackgroundImageVAlign);

            //ApButtonSettings
            WhiteListForTheme.Add(ApButtonSettings.PropertyFontSize);
            WhiteListForTheme.Add(ApButtonSettings.PropertyShape);

            //WhiteList for ApButton and ApColorButton 
            WhiteListForTheme.Add(ApButtonSettings.PropertyActiveBackground);
            WhiteListForTheme.Add(ApButtonSettings.PropertyInactiveBackground);
            WhiteListForTheme.Add(ApButtonSettings.PropertyBorderColor);
            WhiteListForTheme.Add(ApButtonSettings.PropertyPreview);

            WhiteListForTheme.Add(ApBackgroundImage.PropertyActiveBackgroundImage);
            WhiteListForTheme.Add(ApBackgroundImage.PropertyInactiveBackgroundImage);

            WhiteListForTheme.Add(ApImageAlignment.PropertyActiveBackgroundImageHAlign);
            WhiteListForTheme.Add(ApImageAlignment.PropertyActiveBackgroundImageStyle);
            WhiteListForTheme.Add(ApImageAlignment.PropertyActiveBackgroundImageVAlign);
            WhiteListForTheme.Add(ApImageAlignment.PropertyInactiveBackgroundImageHAlign);
            WhiteListForTheme.Add(ApImageAlignment.PropertyInactiveBackgroundImageStyle);
            WhiteListForTheme.Add(ApImageAlignment.PropertyInactiveBackgroundImageVAlign);

            WhiteListForTheme.Add(ApTextSettings.PropertyBold);
            WhiteListForTheme.Add(ApTextSettings.PropertyItalic);
            WhiteListForTheme.Add(ApTextSettings.PropertyActiveTextColor);
            WhiteListForTheme.Add(ApTextSettings.PropertyInactiveTextColor);
            WhiteListForTheme.Add(ApTextSettings.PropertyTextHAlign);
            WhiteListForTheme.Add(ApTextSettings.PropertyTextVAlign);
            WhiteListForTheme.Add(ApTextSettings.PropertyTextPadding);

            //WhiteList for ApLabel
            WhiteListForTheme.Add(ApLabel.PropertyBackground);
            WhiteListForTheme.Add(ApLabel.PropertyBold);
            WhiteListForTheme.Add(ApLabel.PropertyFontSize);
            WhiteListForTheme.Add(ApLabel.PropertyItalic);
            WhiteListForTheme.Add(ApLabel.PropertyTextColor);

            //WhiteList for ApSlider
            WhiteListForTheme.Add(ApSlider.PropertyTrackbarBackground);
            WhiteListForTheme.Add(ApSlider.PropertyTrackbarHighlight);
            WhiteListForTheme.Add(ApSlider.PropertyThumbImage);
            WhiteListForTheme.Add(ApSlider.PropertyThumbColor);
            WhiteListForTheme.Add(ApSlider.PropertyShape);
            WhiteListForTheme.Add(ApSlider.PropertyBackground);
            WhiteListForTheme.Add(ApSlider.PropertyTrackWidth);

            //WhiteList for ApBasicColorPicker
            WhiteListForTheme.Add(ApBasicColorPicker.PropertyBackground);
            WhiteListForTheme.Add(ApBasicColorPicker.PropertyShape);

            //WhiteList for ApAdvanceColorPickerWheel
            WhiteListForTheme.Add(ApAdvanceColorPickerWheel.PropertyBorderColor);
            WhiteListForTheme.Add(ApAdvanceColorPickerWheel.PropertyShowPreview);
        }

        #endregion Private Methods
    }
}
