/*
 * Builds pages of bound controls and moves values between them and a binding object. Controls
 * register with the top form, which keeps all of them, including those on sub form tabs, in one
 * list whose order gives the tab index. SetBindingObject stores the object, and RefreshBindingData
 * copies its values into each bound control after resolving the control's binding path for the
 * object's type. Controls bound to "prefix.member" are filled instead from a detail object given
 * by SetDetailObject. During these copies the initializing and suppress flags are set, so no
 * modification events are raised. End must be called after the controls are built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZENTEFEN.PDM;
using ZENTEFEN.UI.Frontend;

namespace ZENTEFEN.UI
{
    /// <summary>
    /// builds a page of E-controls (table layouts, sub forms as tabs) and binds them to the members of a binding object
    /// </summary>
    public class EForm
    {
        /// <summary>
        /// when true, controls keep their enabled state when set read only
        /// </summary>
        public static bool TuneReadOnly = false;

        /// <summary>
        /// scale factor of the screen (font sizes are divided by it for printing)
        /// </summary>
        public static float SavedAutoScaleFactor = 1f;

        public delegate void BindingToObjectHandler(EObject bindingObject, string bindingName, object value);
        public delegate object BindingFromObjectHandler(EObject bindingObject, string bindingName);

        public class EObjectModifiedEventArgs : EventArgs
        {
            public EObject eobj;
            public string bindingName;
            public bool triggerCalculation;

            public EObjectModifiedEventArgs(EObject eobj, string bindingName, bool triggerCalculation)
            {
                this.eobj = eobj;
                this.bindingName = bindingName;
                this.triggerCalculation = triggerCalculation;
            }
        }

        protected internal string name;
        protected internal Type bindingType;
        protected internal EObject bindingObject;
        /// <summary>
        /// stored with the binding object by SetBindingObject, for use when a control modifies the
        /// object.
        /// </summary>
        protected internal object bindingObjectModifiedTag;
        protected internal ObjectModifiedHandler bindingObjectModifiedHandler;
        protected internal BindingToObjectHandler bindingToObjectHandler;
        protected internal BindingFromObjectHandler bindingFromObjectHandler;
        /// <summary>
        /// set during RefreshBindingData and SetDetailObject and restored afterwards, so a nested
        /// call keeps the outer value.
        /// </summary>
        public bool suppressCallBindingObjectModified = false;
        public string helpTopic;

        /// <summary>
        /// holds contentPanel directly, or after the first AddSubForm a TabControl whose first page
        /// holds contentPanel.
        /// </summary>
        private readonly Panel rootPanel;
        protected Panel contentPanel;
        private TabControl tabControl;
        private readonly List<ETableLayout> layouts = new List<ETableLayout>();
        private readonly List<EBaseCtrl> controls = new List<EBaseCtrl>();
        /// <summary>
        /// the type each control's bindingParams were parsed for; ResolveBinding parses again only
        /// when the object's type differs.
        /// </summary>
        private readonly Dictionary<EBaseCtrl, Type> resolvedTypes = new Dictionary<EBaseCtrl, Type>();
        /// <summary>
        /// keyed by the prefix exactly as passed to DefineDetailObject, with or without a trailing
        /// dot.
        /// </summary>
        private readonly Dictionary<string, MasterDetailData> detailObjects = new Dictionary<string, MasterDetailData>();
        private readonly List<ESubForm> subForms = new List<ESubForm>();
        /// <summary>
        /// only the top form's flag counts; sub forms read it through GetParentForm.
        /// </summary>
        private bool isInitializingForm;

        public event EventHandler<BindingObjectEventArgs> PreSetBindingObject;
        public event EventHandler<BindingObjectEventArgs> AfterSetBindingObject;
        public event EventHandler<EObjectModifiedEventArgs> EObjectModified;

        /// <summary>
        /// form with its own panel (e.g. added to an EFormContainer)
        /// </summary>
        public EForm(string name, Type bindingType)
            : this(new Panel { Dock = DockStyle.Fill }, name, bindingType)
        {
            // only this constructor calls InitControls; with the panel constructors the caller
            // does.
            InitControls();
        }

        public EForm(Panel panel, string name)
            : this(panel, name, null)
        { }

        public EForm(Panel panel, string name, Type bindingType)
        {
            this.name = name;
            this.bindingType = bindingType;
            rootPanel = panel;
            // without a panel no content panel is created.
            if (panel != null)
            {
                contentPanel = new Panel { Dock = DockStyle.Fill, Name = name };
                rootPanel.Controls.Add(contentPanel);
            }
        }

        /// <summary>
        /// derived forms build their controls here
        /// </summary>
        public virtual void InitControls()
        {
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// the panel holding the form
        /// </summary>
        public Panel Panel
        {
            get { return rootPanel; }
        }

        /// <summary>
        /// the tabs of the sub forms (null without sub forms)
        /// </summary>
        public TabControl TabControl
        {
            get { return tabControl; }
        }

        public virtual bool Visible
        {
            get { return rootPanel.Visible; }
            set { rootPanel.Visible = value; }
        }

        public virtual Color BackgroundColor
        {
            get { return contentPanel.BackColor; }
            set { contentPanel.BackColor = value; }
        }

        public bool IsInitializingForm
        {
            get { return GetParentForm().isInitializingForm; }
        }

        public EObject BindingObject
        {
            get { return GetParentForm().bindingObject; }
        }

        /// <summary>
        /// the top form (a sub form returns its parent)
        /// </summary>
        public virtual EForm GetParentForm()
        {
            return this;
        }

        public ETableLayout AddTableLayout(ETableLayoutHints hints)
        {
            ETableLayout layout = new ETableLayout(this, hints);
            // each new layout turns the earlier ones into top-docked, auto-sized panels;
            // BringToFront makes the new panel the last one docked, so it sits below them.
            foreach (ETableLayout l in layouts)
            {
                l.Panel.Dock = DockStyle.Top;
                l.Panel.AutoSize = true;
            }
            layouts.Add(layout);
            contentPanel.Controls.Add(layout.Panel);
            layout.Panel.BringToFront();
            return layout;
        }

        public bool HasPanel(ETableLayout layout)
        {
            return layouts.Contains(layout);
        }

        public object GetPanel(int index)
        {
            // e.g. -1 or layouts.Count gives null.
            return index >= 0 && index < layouts.Count ? layouts[index] : null;
        }

        /// <summary>
        /// replaces a table layout by a new, empty one at the same place
        /// </summary>
        public ETableLayout ReplaceTableLayout(ETableLayout layout, ETableLayoutHints hints)
        {
            ETableLayout newLayout = new ETableLayout(this, hints);
            int i = layouts.IndexOf(layout);
            // a layout that does not belong to this form is not replaced; a new one is appended
            // with the hints instead.
            if (i < 0)
            {
                return AddTableLayout(hints);
            }
            layouts[i] = newLayout;
            Control parent = layout.Panel.Parent;
            newLayout.Panel.Dock = layout.Panel.Dock;
            newLayout.Panel.AutoSize = layout.Panel.AutoSize;
            // the child index is kept so the new panel takes the old one's place in the docking
            // order.
            int childIndex = parent.Controls.GetChildIndex(layout.Panel);
            parent.Controls.Remove(layout.Panel);
            parent.Controls.Add(newLayout.Panel);
            parent.Controls.SetChildIndex(newLayout.Panel, childIndex);
            // the old layout's controls leave the top form's list, so refreshes no longer touch
            // them.
            GetParentForm().UnregisterControls(layout);
            layout.Panel.Dispose();
            return newLayout;
        }

        /// <summary>
        /// adds a tab; the form's own controls become the first tab
        /// </summary>
        public virtual ESubForm AddSubForm(object id, string title)
        {
            if (tabControl == null)
            {
                // the first sub form moves the form's own content into a first tab titled with the
                // form's name.
                tabControl = new TabControl { Dock = DockStyle.Fill };
                rootPanel.Controls.Remove(contentPanel);
                TabPage firstPage = new TabPage(name);
                firstPage.Controls.Add(contentPanel);
                tabControl.TabPages.Add(firstPage);
                rootPanel.Controls.Add(tabControl);
            }
            // the id is kept in the tab's Tag.
            TabPage page = new TabPage(title) { Tag = id };
            tabControl.TabPages.Add(page);
            ESubForm subForm = new ESubForm(this, id, page);
            subForms.Add(subForm);
            return subForm;
        }

        /// <summary>
        /// ends building the form
        /// </summary>
        public void End()
        {
            // layouts are finished before sub forms; values are shown here only if an object was
            // set earlier, otherwise SetBindingObject shows them later.
            foreach (ETableLayout layout in layouts)
                layout.EndTableLayout();
            foreach (ESubForm subForm in subForms)
                subForm.End();
            if (bindingObject != null)
                RefreshBindingData();
        }

        internal virtual void RegisterControl(EBaseCtrl ctrl, string bindingName)
        {
            // registration happens on the top form, since ESubForm forwards it there.
            ctrl.bindingForm = this;
            // the number of controls registered before this one, i.e. the order of creation.
            ctrl.tabIndex = controls.Count;
            controls.Add(ctrl);

            if (!string.IsNullOrEmpty(bindingName))
            {
                ctrl.isBindingCtrl = true;
                ctrl.bindingName = bindingName;
                ctrl.origBindingName = bindingName;
                int dot = bindingName.IndexOf('.');
                // the prefix is defined as "name" or, as FormDBVersion does, "name."
                string prefix = dot <= 0 ? null : detailObjects.ContainsKey(bindingName.Substring(0, dot)) ? bindingName.Substring(0, dot)
                    : detailObjects.ContainsKey(bindingName.Substring(0, dot + 1)) ? bindingName.Substring(0, dot + 1) : null;
                // the prefix is looked up only here, so DefineDetailObject must come before the
                // control is registered; e.g. "addr.street" with key "addr" or "addr." gets that
                // key as prefix, while a name without a dot or starting with a dot gets none.
                if (prefix != null)
                {
                    ctrl.bindsToDetailObject = true;
                    ctrl.detailObjectPrefix = prefix;
                }
            }
        }

        internal void UnregisterControls(ETableLayout layout)
        {
            controls.RemoveAll(c => c.tableLayout == layout);
        }

        public void SetBindingType(Type type)
        {
            // the type is stored on the top form.
            GetParentForm().bindingType = type;
        }

        public void SetBindingObject(EObject eobj)
        {
            SetBindingObject(eobj, null, null, true);
        }

        /// <summary>
        /// shows eobj in the controls; handler is called with tag whenever a control modifies eobj
        /// </summary>
        public void SetBindingObject(EObject eobj, object tag, ObjectModifiedHandler handler, bool refresh)
        {
            // sub forms forward to the top form, which alone holds the binding object.
            EForm form = GetParentForm();
            if (form != this)
            {
                form.SetBindingObject(eobj, tag, handler, refresh);
                return;
            }

            // the handlers of the events see IsInitializingForm: they show values, they do not modify the object
            bool wasInitializing = isInitializingForm;
            isInitializingForm = true;
            try
            {
                // raised before the fields change, so handlers still see the previous
                // BindingObject.
                PreSetBindingObject?.Invoke(this, new BindingObjectEventArgs(eobj, tag));
                bindingObject = eobj;
                bindingObjectModifiedTag = tag;
                bindingObjectModifiedHandler = handler;
                // with refresh false the controls keep their old values until RefreshBindingData
                // runs.
                if (refresh)
                    RefreshBindingData();
                OnAfterSetBindingObject(eobj, tag);
            }
            finally
            {
                isInitializingForm = wasInitializing;
            }
        }

        /// <summary>
        /// called after a new binding object was set; raises AfterSetBindingObject
        /// </summary>
        public virtual void OnAfterSetBindingObject(EObject eobj, object tag)
        {
            AfterSetBindingObject?.Invoke(this, new BindingObjectEventArgs(eobj, tag));
        }

        /// <summary>
        /// lays out the table layout again (after controls were shown or hidden)
        /// </summary>
        public void PerformLayout(ETableLayout layout)
        {
            layout?.PerformLayoutEForm();
        }

        public EObject GetBindingObject()
        {
            return BindingObject;
        }

        /// <summary>
        /// shows the values of the binding object (and detail objects) in all bound controls
        /// </summary>
        public void RefreshBindingData()
        {
            EForm form = GetParentForm();
            if (form != this)
            {
                form.RefreshBindingData();
                return;
            }

            bool wasInitializing = isInitializingForm;
            bool wasSuppressed = suppressCallBindingObjectModified;
            isInitializingForm = true;
            suppressCallBindingObjectModified = true;
            try
            {
                // a copy of the list is walked, so showing values may add or remove controls, e.g.
                // through ReplaceTableLayout, without breaking the loop.
                foreach (EBaseCtrl ctrl in controls.ToArray())
                {
                    if (!ctrl.isBindingCtrl)
                        continue;
                    EObject obj = ctrl.GetBindingObject();
                    // controls without an object to show, e.g. before any object was set, keep
                    // their values.
                    if (obj == null)
                        continue;
                    // resolved per actual type of the object, so objects of different subtypes
                    // each get their own parsed path.
                    ResolveBinding(ctrl, obj.GetType());
                    ctrl.FromBindingObject();
                    // the shown value is kept as the control's oldValue.
                    ctrl.oldValue = ctrl.GetValue();
                }
            }
            finally
            {
                isInitializingForm = wasInitializing;
                suppressCallBindingObjectModified = wasSuppressed;
            }
        }

        private void ResolveBinding(EBaseCtrl ctrl, Type type)
        {
            Type resolved;
            // the cache is used only when parameters exist and were parsed for the same type.
            if (ctrl.bindingParams != null && resolvedTypes.TryGetValue(ctrl, out resolved) && resolved == type)
                return;

            // e.g. "addr.street" with prefix "addr." trims to "addr", length 4, and keeps the text
            // after index 5, "street"; the prefix "addr" gives the same.
            string path = ctrl.bindsToDetailObject ? ctrl.bindingName.Substring(ctrl.detailObjectPrefix.TrimEnd('.').Length + 1) : ctrl.bindingName;
            ctrl.bindingParams = BindingParams.Parse(path, type);
            resolvedTypes[ctrl] = type;
        }

        protected internal virtual void OnEObjectModified(EObjectModifiedEventArgs e)
        {
            // no event while the top form is filling its controls.
            if (!GetParentForm().isInitializingForm)
                EObjectModified?.Invoke(this, e);
        }

        #region detail objects

        /// <summary>
        /// controls bound to "prefix.member" show the detail object set by SetDetailObject
        /// </summary>
        public void DefineDetailObject(string prefix, Type type, bool disableWhenEmpty)
        {
            // redefining a prefix replaces its data, dropping any detail object already set.
            GetParentForm().detailObjects[prefix] = new MasterDetailData { prefix = prefix, detailType = type, disableWhenEmpty = disableWhenEmpty };
        }

        public MasterDetailData GetMasterDetailData(string prefix)
        {
            MasterDetailData mdd;
            // an undefined prefix gets a new entry that is not stored, so later changes to it are
            // lost and its controls are never disabled.
            return GetParentForm().detailObjects.TryGetValue(prefix, out mdd) ? mdd : new MasterDetailData { prefix = prefix };
        }

        public EObject GetDetailObject(string prefix)
        {
            return GetMasterDetailData(prefix).detailObject;
        }

        public void SetDetailObject(string prefix, EObject detailObject, bool enable)
        {
            SetDetailObject(prefix, detailObject, null, enable);
        }

        public void SetDetailObject(string prefix, EObject detailObject, object tag, bool enable)
        {
            MasterDetailData mdd = GetMasterDetailData(prefix);
            mdd.detailObject = detailObject;
            mdd.detailObjectTag = tag;
            // enabled only when enable is true and an object is given.
            mdd.enabled = enable && detailObject != null;

            EForm form = GetParentForm();
            bool wasInitializing = form.isInitializingForm;
            bool wasSuppressed = form.suppressCallBindingObjectModified;
            form.isInitializingForm = true;
            form.suppressCallBindingObjectModified = true;
            try
            {
                foreach (EBaseCtrl ctrl in form.controls)
                {
                    if (ctrl.bindsToDetailObject && ctrl.detailObjectPrefix == prefix)
                    {
                        // with no detail object the controls keep their previous values; only
                        // their enabled state changes.
                        if (detailObject != null)
                        {
                            form.ResolveBinding(ctrl, detailObject.GetType());
                            ctrl.FromBindingObject();
                            ctrl.oldValue = ctrl.GetValue();
                        }
                        // controls are enabled or disabled only when the prefix was defined with
                        // disableWhenEmpty.
                        if (mdd.disableWhenEmpty)
                            ctrl.Enabled = mdd.enabled;
                    }
                }
            }
            finally
            {
                form.isInitializingForm = wasInitializing;
                form.suppressCallBindingObjectModified = wasSuppressed;
            }

            (this as IEMasterDetail)?.OnEnableDetailObject(prefix, mdd.enabled);
        }

        #endregion

        /// <summary>
        /// sets the visibility of the controls; returns true if any of them changed
        /// </summary>
        public static bool SetVisible(bool visible, params EBaseCtrl[] ctrls)
        {
            bool modified = false;
            foreach (EBaseCtrl ctrl in ctrls)
            {
                // null entries are skipped.
                if (ctrl != null && ctrl.Visible != visible)
                {
                    ctrl.Visible = visible;
                    modified = true;
                }
            }
            return modified;
        }
    }

    /// <summary>
    /// tab of an EForm; its controls bind to the binding object of the parent form
    /// </summary>
    public class ESubForm : EForm
    {
        /// <summary>
        /// may itself be a sub form; GetParentForm walks up to the top form.
        /// </summary>
        private readonly EForm parent;
        private readonly TabPage tabPage;
        public readonly object id;

        /// <summary>
        /// the tab page serves as the panel, so the content panel is created inside the tab and
        /// named after the tab text.
        /// </summary>
        internal ESubForm(EForm parent, object id, TabPage tabPage)
            : base(tabPage, tabPage.Text)
        {
            this.parent = parent;
            this.id = id;
            this.tabPage = tabPage;
        }

        public TabPage TabPage
        {
            get { return tabPage; }
        }

        public override EForm GetParentForm()
        {
            return parent.GetParentForm();
        }

        internal override void RegisterControl(EBaseCtrl ctrl, string bindingName)
        {
            // all controls of all tabs share the top form's list and tab order.
            GetParentForm().RegisterControl(ctrl, bindingName);
        }

        public override ESubForm AddSubForm(object id, string title)
        {
            // nested sub forms are forwarded up, so every tab sits in the top form's tab control.
            return parent.AddSubForm(id, title);
        }

        public override Color BackgroundColor
        {
            get { return tabPage.BackColor; }
            // the content panel covers the tab page, so both get the colour.
            set { tabPage.BackColor = contentPanel.BackColor = value; }
        }

        /// <summary>
        /// the tab's index when it was hidden; -1 while it is shown.
        /// </summary>
        private int hiddenTabIndex = -1;

        /// <summary>
        /// a hidden sub form has no tab: the tab is removed from the tab control and put back at its place
        /// </summary>
        public override bool Visible
        {
            get { return hiddenTabIndex < 0; }
            set
            {
                TabControl tc = parent.GetParentForm().TabControl;
                // without sub forms there is no tab control and nothing changes.
                if (tc == null || value == Visible)
                    return;
                if (!value)
                {
                    hiddenTabIndex = tc.TabPages.IndexOf(tabPage);
                    tc.TabPages.Remove(tabPage);
                }
                else
                {
                    // Math.Min keeps the index valid when tabs were removed since; e.g. hidden at
                    // index 3 with 2 pages left, it goes back at index 2.
                    tc.TabPages.Insert(Math.Min(hiddenTabIndex, tc.TabPages.Count), tabPage);
                    hiddenTabIndex = -1;
                }
            }
        }

        /// <summary>
        /// brings this tab to the front
        /// </summary>
        public void SetSelectedTab()
        {
            // a hidden tab has no tab control as parent, so nothing happens.
            if (tabPage.Parent is TabControl tc)
                tc.SelectedTab = tabPage;
        }
    }

    /// <summary>
    /// hosts the EForms of a module in one control
    /// </summary>
    public class EFormContainer
    {
        private readonly Control parent;
        private readonly List<EForm> forms = new List<EForm>();

        public EFormContainer(Control parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// adds the form that is shown next: the forms added before are hidden
        /// </summary>
        public void Add(EForm eform)
        {
            // only the form added last stays visible.
            foreach (EForm form in forms)
                form.Visible = false;
            forms.Add(eform);
            eform.Panel.Dock = DockStyle.Fill;
            parent.Controls.Add(eform.Panel);
        }

        public IList<EForm> Forms
        {
            get { return forms; }
        }
    }

    public static class UIHelpers
    {
        /// <summary>
        /// sets fonts and colours of the user interface
        /// </summary>
        public static void SetDefaultColors()
        {
            ESettings.defFont = SystemFonts.DefaultFont;
            ESettings.dialogFont = SystemFonts.DialogFont;
            ESettings.defBackColorTabPages = SystemColors.Window;
            // marks the settings as loaded.
            ESettings.settingsLoaded = true;
        }
    }
}
