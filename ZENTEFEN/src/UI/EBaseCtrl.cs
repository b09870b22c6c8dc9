using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using ZENTEFEN.PDM;
using ZENTEFEN.UI.Frontend;  // for IOnModifiedBindingObject

namespace ZENTEFEN.UI
{
    /// <summary>
    /// EBaseCtrl : Base-class contains all the ZENTEFEN specialized behavior like:
    ///       - actual value retrieval from binding object and/os form
    ///       - setting a new value (incl. OnModifiedControl-Event
    ///         and OnModifiedBindingObject-Event)
    /// </summary>
    public class EBaseCtrl
    {
        /// <summary>
        /// Member 'bindsToDetailObject' overrides ctrls' default binding (EForm.bindingObject) and
        /// takes the detailObject referenced by 'detailObjectPrefix' of the ctrl's parent (must implement IEMasterDetail)
        /// </summary>
        internal bool bindsToDetailObject = false;
        /// <summary>
        /// Member path from the binding object; the last element is the one read and written.
        /// </summary>
        internal BindingParams[] bindingParams;
        internal object oldValue;
        internal int tabIndex;
        internal bool isHighlighted = false;
        internal object origValue;  // original value at init. of the form
        // read in from Binding-File -> FromBindingObject() 

        // normally, every baseCtrl-Instance has a reference to the object,to which it is being bound to. This information is obtaines from the bindingParams[].objectName. However there are situations, where a form only gets a single, detached EObject bound to it, with different controls being bound to different single member variables of this detached object [not part of any inner object of the form's binding object]. This single detached object is passed by EForm.AssignBindingObject(EObject bindingObject, string prefixpath) -> Init() -> context.bindingForm.Construct... -> control.Construct( context) [where context.bindingForm == this is the current form). So, if ctrl is part of a detached binding object, the control will have to use 'externalBindingObject'. userDefinedBindingComponentName is not needed, because detached objects have no prefix

        internal EObject externalBindingObject;

        internal string detailObjectPrefix;
        internal string origBindingName;  // original bindingName (prior to userDefinedBinding-Override)
        internal Type origCtrlBindingType;
        internal Type origBindingFieldType;  // for user defined bindings only
        internal Color defaultBackColor;
        public object tag = null;
        public static EBaseCtrl highlightedControl = null;
        public static bool HighlightingEnabled = false;
        /// <summary>
        /// Layout program class
        /// </summary>
        protected internal ETableLayout tableLayout;
        /// <summary>
        /// Control that comes equipped with ZENTEFEN functionality
        /// </summary>
        protected internal readonly Control control;

        /// <summary>
        /// is bound to a data base field?
        /// </summary>
        protected internal bool isBindingCtrl;
        /// <summary>
        /// data base field bound to
        /// </summary>
        protected internal string bindingName;
        /// <summary>
        /// form of control
        /// </summary>
        protected internal EForm bindingForm; // IEBindable

        /// <summary>
        /// control HELP topic id
        /// </summary>
        public string HelpId = null;
        /// <summary>
        /// causes the CallModifiedHandler to call ModifiedHandler if ctrl is ReadOnly
        /// </summary>
        public bool CallValueChangedHandlerWhenReadOnly = false;

        /// <summary>
        /// is NOT enabled when FormState.FORM_STATE_IS_READONLY is set
        /// </summary>
        private bool _ExcludeFromAutoEnable = false;
        public bool ExcludeFromAutoEnable
		{
			get { return _ExcludeFromAutoEnable; }
			set { _ExcludeFromAutoEnable = value; }
		}

        /////////////////////////////////////////////////////////////
        //
        // vvv properties
        //
        /// <summary>
        /// user usable control on form
        /// </summary>
        public Control Control
        {
            get
            {
                return control;
            }
        }

        /// <summary>
        /// name by which this control is bound to a data base field
        /// </summary>
        public string BindingName
        {
            get
            {
                return bindingName;
            }
        }
        public virtual string ControlName
        {
			get
			{
				return control != null ? control.Name : null;
			}
			set
			{
				if ( control != null)
				{
					control.Name = value;
				}
			}
        }
        /// <summary>
        /// set control's readonly
        ///        - a readonly ctrl is removed from
        ///          the available taborder!
        /// </summary>
        public virtual bool ReadOnly
        {
            get
            {
                // The base is never read-only; subclasses override this, and ValueChangedHandler
                // relies on this getter.
                return false;
            }
            set
            {
                // Read-only means tab index 0 and no tab stop; the tabIndex field is what comes
                // back when the control is editable again.
                control.TabIndex = value ? 0 : tabIndex;
                control.TabStop = !value;
            }
        }

        // error-highlighting
        public static void ResetHighlightedControl()
        {
            // Only one control is highlighted at a time, across all forms; nothing happens while
            // highlighting is disabled.
            if (HighlightingEnabled && highlightedControl != null)
            {
                highlightedControl.HighlightControl(false);
                highlightedControl = null;
            }
        }

        public virtual void ActivateControl(ControlContext cc)
        {
            control.Select();

            if (HighlightingEnabled)
            {
                ResetHighlightedControl();

                if (cc.doHighlight)
                {
                    HighlightControl(true);
                    highlightedControl = this;
                }

                isHighlighted = cc.doHighlight;
            }
        }

        public virtual void HighlightControl(bool doHighlight)
        {
            // The back color is saved only on the change into highlighting, so a second
            // HighlightControl(true) cannot store yellow as the color to restore.
            if (doHighlight && !isHighlighted) defaultBackColor = control.BackColor;
            control.BackColor = doHighlight ? Color.Yellow : defaultBackColor;
        }

        /// <summary>
        /// set/get control's visibility
        ///                      - comes handy when controlcontainer aren't suitable
        /// </summary>
        public virtual bool Visible
        {
            get
            {
                return visibleState;
            }
            set
            {
                // visibleState keeps the requested value, because control.Visible reads false
                // while any parent is hidden.
                control.Visible = visibleState = value;
            }
        }
        protected bool visibleState = true;

        /// <summary>
        /// set/get control's enabled state
        ///                      - comes handy for enabling/disabling sets of 
        ///                        user interface controls
        /// </summary>
        public virtual bool Enabled
        {
            get
            {
                return control.Enabled;
            }
            set
            {
                control.Enabled = value;
            }
        }

        ///
        /// ^^^ properties
        //
        /////////////////////////////////////////////////////////////


        /// <summary>
        /// EBaseCtrl-Constructor:
        ///    bind values (layout, ctrl, etc.)
        ///    set handlers
        /// </summary>
        /// <param name="layout">layout manager </param>
        /// <param name="ctrl">control</param>
        /// <param name="setHandler"><c>true</c>, sets handler</param>
        protected internal EBaseCtrl(ETableLayout layout, Control ctrl, bool setHandler)
        {
            tableLayout = layout;
            control = ctrl;
            isBindingCtrl = false;

            // Handlers are hooked only for a real control with setHandler true.
            if ( ctrl != null & setHandler )
            {
                // since 5.002
                control.Leave += new EventHandler(LeaveEventHandler);
                // set control's modified-handlers
                SetModifyHandler();
            }

            // Every wrapped control starts with an empty Name, whatever it had before.
            if (control != null)
                control.Name = "";
        }

        /// <summary>
        /// method to set modified-handlers
        /// </summary>
        protected virtual void SetModifyHandler()
        {
            // CausesValidation makes a focus change raise Validating, which compares against the
            // value saved on Enter.
            control.Validating += new System.ComponentModel.CancelEventHandler(ValidatingEventHandler);
            control.Enter += new EventHandler(EnterEventHandler);
            control.CausesValidation = true;
        }

        /// <summary>
        /// buffer for the modified event-handler (don't use)
        /// </summary>
        protected virtual event OnModifiedHandler _ModifiedHandler;

        /// <summary>
        ///  modified-handlers: can only be removed and added
        ///            , but only called directly via CallModifiedHandler(..)
        /// </summary>
        public virtual event OnModifiedHandler ModifiedHandler
        {
            add
            {
                this._ModifiedHandler += value;
            }
            remove
            {
                this._ModifiedHandler -= value;
            }
        }

        public bool ModifiedHandlerIsSet()
        {
            return this._ModifiedHandler != null;
        }

        /// <summary>
        /// called whenever the value of the control has changed
        /// </summary>
        protected void ValueChangedHandler(Object sender, EventArgs eventArgs)
        {
            // The value goes into the binding object first, so the modified handlers and the
            // detail notification see the new value.
            if (!ReadOnly || CallValueChangedHandlerWhenReadOnly)
            {
                ToBindingObject();
                CallModifiedHandler(true, TriggersCalculation);

                if (bindsToDetailObject && this.bindingForm is IEMasterDetail)
                {
                    MasterDetailData mdd = this.bindingForm.GetMasterDetailData(detailObjectPrefix);

                    // Master-detail forms are told of the change only while a detail object is
                    // present.
                    if (mdd.detailObject != null)
                    {
                        (this.bindingForm as IEMasterDetail).OnDetailObjectModified(detailObjectPrefix, mdd.detailObject, mdd.detailObjectTag);
                    }
                }
            }
        }

        /// <summary>
        /// validating event from control; whenever the focus leaves this control and the value of the control has changed.
        /// </summary>
        protected void ValidatingEventHandler(Object sender, System.ComponentModel.CancelEventArgs eventArgs)
        {
            // Only a value changed since Enter counts; object.Equals also treats two nulls as
            // equal.
            if (!object.Equals(GetValue(), oldValue))
            {
                // The shared guard set is emptied, so no control left in it can block this call.
                recursionSet.Clear();

                // A false result cancels the focus change. oldValue stays as it was, so the
                // rejected value is checked again on the next leave.
                if (!CallModifiedHandler(true, TriggersCalculation))
                {
                    eventArgs.Cancel = true;
                }
                else
                    oldValue = GetValue();
            }
        }

        internal EObject GetBindingObject()
        {
            EObject retObj;

            // Source order: the detail object, then a detached external object, then the form's
            // binding object; the result may be null.
            if (bindsToDetailObject)
            {
                MasterDetailData mdd = this.bindingForm.GetMasterDetailData(detailObjectPrefix);
                retObj = mdd.detailObject;
            }
            else
                retObj = externalBindingObject ?? this.bindingForm.bindingObject;

            return retObj;
        }

        protected internal void CallBindingObjectModifiedHandler(bool triggerCalculation)
        {
            if (isBindingCtrl && bindingForm != null)
            {
                EObject bindingObj = GetBindingObject();

                if (bindingObj != null)
                {
                    // Both the IOnModifiedBindingObject call and the delegate need a delegate and
                    // no suppression; OnEObjectModified below is raised regardless.
                    if (   (this.bindingForm.bindingObjectModifiedHandler != null) 
                        && (this.bindingForm.suppressCallBindingObjectModified == false))
                    {
                        // call the static handler

                        if (this.bindingForm is IOnModifiedBindingObject)
                        {
                            (this.bindingForm as IOnModifiedBindingObject).OnModifiedBindingObject(
                                GetBindingObject(),  // use new IOnModifiedBindingObject 
                                this.bindingForm.bindingObjectModifiedTag);
                        }

                        this.bindingForm.bindingObjectModifiedHandler(
                            bindingObj,
                            new ObjectModifiedArgs(
                                this.bindingForm.bindingObjectModifiedTag
                                , triggerCalculation));
                    }

                    this.bindingForm.OnEObjectModified(new EForm.EObjectModifiedEventArgs(
                        bindingObj, bindingName, triggerCalculation));
                }
            }
        }

        /// <summary>
        /// makes buffer for old value available for checks (E.levelRestrictionCheck.CheckLevel-Handler)
        /// </summary>
        protected void EnterEventHandler(Object sender, EventArgs eventArgs)
        {
            // Baseline for the change test in ValidatingEventHandler.
            oldValue = GetValue();
        }

        /// <summary>
        /// this code is more-or-less empty to reduce LeaveEventHandler message calls (since 5.002)
        /// </summary>
        protected void LeaveEventHandler(Object sender, EventArgs eventArgs)
        {
        }

        /// <summary>
        /// method to copy user-input to the correct fields of the binding object
        /// </summary>
        public virtual void ToBindingObject()
        {
            object tempObj;

            if (isBindingCtrl && bindingForm != null && (GetBindingObject() != null))
            {
                tempObj = this.GetBindingObject();

                object ctrlValue = GetValue();

                // A form-level handler replaces the whole member walk; bindingParams is not used
                // then.
                if (bindingForm.bindingToObjectHandler != null)
                {
                    bindingForm.bindingToObjectHandler(GetBindingObject(), bindingName, ctrlValue);
                }
                else
                {
                    int x;

                    // Every element but the last is navigated; after the loop x is
                    // bindingParams.Length - 1, the member actually written. bindingParams needs
                    // at least one element.
                    for (x = 0; x < bindingParams.Length - 1; x++)
                    {
                        // Each step reads its member; an ARRAY or NAMED_INDEXER step then picks
                        // the element by arrayIndex or nameIndex. For example, member Items with
                        // arrayIndex 2 continues with Items[2].
                        tempObj = GetValueFromMemberInfo(tempObj, x);

                        if (bindingParams[x].bindingParamsType == BindingParamsType.ARRAY)
                        {
                            int arrIdx = bindingParams[x].arrayIndex;
                            Array arr = tempObj as Array;

                            try
                            {
                                tempObj = arr.GetValue(arrIdx);
                            }
                            catch (IndexOutOfRangeException)
                            {
                                throw new EBaseException("Out of Range error: Binding write access to <"
                                    + bindingName + "> at <" + bindingParams[x].fieldName + "> failed, index:"
                                    + arrIdx.ToString() + ", arr.size:" + arr.Length.ToString());
                            }
                        }
                        else if (bindingParams[x].bindingParamsType == BindingParamsType.NAMED_INDEXER )
                        {
                            INamedIndexer namedIdx = tempObj as INamedIndexer;
                            string key = bindingParams[x].nameIndex;

                            try
                            {
                                tempObj = namedIdx.Get(key);
                            }
                            catch (Exception)
                            {
                                throw new EBaseException(
                                    "Error on accessing INamedIndexer: Binding write access to <"
                                    + bindingName  + "> at <" + bindingParams[x].fieldName + "> failed, key:"
                                    + key + ", size:" + namedIdx.Count.ToString() );
                            }
                        }
                    }

                    // A final ARRAY element stores into the existing array at arrIdx; the member
                    // itself is not reassigned.
                    if (bindingParams[x].bindingParamsType == BindingParamsType.ARRAY)
                    {
                        int arrIdx = bindingParams[x].arrayIndex;
                        var target = GetValueFromMemberInfo(tempObj, x);
                        Array arr = target as Array;

                        try
                        {
                            arr.SetValue(ctrlValue, arrIdx);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            throw new EBaseException("Out of Range error: Binding write access to <"
                                + bindingName + "> at <" + bindingParams[x].fieldName + "> failed, index:"
                                + arrIdx.ToString() + ", arr.size:" + arr.Length.ToString());
                        }
                    }
                    else
                    {
                        // Named indexers are only read through Get, so one cannot be the written
                        // end of a path.
                        if (bindingParams[x].bindingParamsType == BindingParamsType.NAMED_INDEXER)
                        {
                            throw new EBaseException( "Error on accessing INamedIndexer: named index can not be an end element at binding:"
                                + bindingName);
                        }
                        else
                        {
                            SetValueFromMemberInfo(tempObj, ctrlValue, x);
                        }
                    }
                }
            }
        }

        private void SetValueFromMemberInfo(object targetObj, object valueObj, int i)
        {
            // a number box gives a double also for an int member (e.g. a count)
            Type memberType = (bindingParams[i].memberInfo as FieldInfo)?.FieldType ?? (bindingParams[i].memberInfo as PropertyInfo)?.PropertyType;
            // A double for another primitive member is converted. A float keeps the fraction;
            // integral types round half to even, so 2.5 becomes 2 and 3.5 becomes 4. A value out
            // of range, like 300 for a byte, throws OverflowException. Decimal is not primitive
            // and is passed unchanged.
            if (valueObj is double d && memberType != null && memberType != typeof(double) && memberType.IsPrimitive)
                valueObj = Convert.ChangeType(memberType == typeof(float) ? d : Math.Round(d), memberType, System.Globalization.CultureInfo.InvariantCulture);
            if (bindingParams[i].memberInfo is FieldInfo)
            {
                (bindingParams[i].memberInfo as FieldInfo).SetValue(targetObj, valueObj);
            }
            else if (bindingParams[i].memberInfo is PropertyInfo)
            {
                // a get-only property (FormDBVersion binds DBVersionInfo.Version) is shown, not written
                if ((bindingParams[i].memberInfo as PropertyInfo).CanWrite)
                    (bindingParams[i].memberInfo as PropertyInfo).SetValue(targetObj, valueObj, null);
            }
            else
            {
                throw new EBaseException("unknown supported MemberInfo type for:" + bindingParams[i].GetType()?.ToString()
                    + ", in binding:" + bindingName);
            }
        }


        /// <summary>
        /// method to read-in all fields of the binding object
        /// </summary>
        protected internal virtual object GetValueFromBindingObject()
        {
            object value = null;

            if (isBindingCtrl && bindingForm != null && (GetBindingObject() != null))
            {
                object tempObj = GetBindingObject();

                if (this.bindingForm.bindingFromObjectHandler != null)
                {
                    value = bindingForm.bindingFromObjectHandler(GetBindingObject(), bindingName);
                }
                else
                {
                    int x;

                    for (x = 0; x < bindingParams.Length - 1; x++)
                    {
                        tempObj = GetValueFromMemberInfo(tempObj, x);

                        // On reading, a null anywhere on the path yields null instead of an
                        // exception.
                        if (tempObj == null)
                            return null;

                        if (bindingParams[x].bindingParamsType == BindingParamsType.ARRAY)
                        {
                            int arrIdx = bindingParams[x].arrayIndex;
                            Array arr = tempObj as Array;

                            try
                            {
                                tempObj = arr.GetValue(arrIdx);
                            }
                            catch (IndexOutOfRangeException)
                            {
                                throw new EBaseException("Out of Range error: Binding read access to <"
                                    + bindingName + "> at <" + bindingParams[x].fieldName + "> failed, index:"
                                    + arrIdx.ToString() + ", arr.size:" + arr.Length.ToString());
                            }
                        }
                        else if (bindingParams[x].bindingParamsType == BindingParamsType.NAMED_INDEXER)
                        {
                            INamedIndexer namedIdx = tempObj as INamedIndexer;
                            string key = bindingParams[x].nameIndex;

                            try
                            {
                                tempObj = namedIdx.Get(key);
                            }
                            catch (Exception)
                            {
                                throw new EBaseException(
                                    "Error on accessing INamedIndexer: Binding write access to <"
                                    + bindingName + "> at <" + bindingParams[x].fieldName + "> failed, key:"
                                    + key + ", size:" + namedIdx.Count.ToString());
                            }
                        }
                    }

                    if (tempObj == null)
                        return null;

                    if (bindingParams[x].bindingParamsType == BindingParamsType.ARRAY)
                    {
                        int arrIdx = bindingParams[x].arrayIndex;
                        tempObj = GetValueFromMemberInfo(tempObj, x);
                        Array arr = tempObj as Array;

                        try
                        {
                            value = arr.GetValue(arrIdx);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            throw new EBaseException("Out of Range error: Binding read access to <"
                                + bindingName + "> at <" + bindingParams[x].fieldName + "> failed, index:"
                                + arrIdx.ToString() + ", arr.size:" + arr.Length.ToString());
                        }
                    }
                    else
                    {
                        if (bindingParams[x].bindingParamsType == BindingParamsType.NAMED_INDEXER)
                        {
                            throw new EBaseException("Error on accessing INamedIndexer: named index can not be an end element at binding:"
                                + bindingName);
                        }
                        else
                            value = GetValueFromMemberInfo(tempObj, x);
                    }
                }
            }

            return value;
        }

        private object GetValueFromMemberInfo(object sourceObj, int i)
        {
            object retObj = null;

            if (bindingParams[i].memberInfo is FieldInfo)
            {
                retObj = (bindingParams[i].memberInfo as FieldInfo).GetValue(sourceObj);
            }
            else if (bindingParams[i].memberInfo is PropertyInfo)
            {
		        try
        		{
                    retObj = (bindingParams[i].memberInfo as PropertyInfo).GetValue(sourceObj, null);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                throw new EBaseException("unknown supported MemberInfo type for:" + bindingParams[i].GetType()?.ToString()
                    + ", in binding:" + bindingName);
            }

            return retObj;
        }

        /// <summary>
        /// method to show all bound values in their gui representation
        /// </summary>
        public virtual void FromBindingObject()
        {
            if (isBindingCtrl && bindingForm != null && (GetBindingObject() != null))
            {
                object value = GetValueFromBindingObject();

                // black-line-bug solved with next line
                this.origValue = value;

                // A null leaves other controls showing their previous value; only text boxes are
                // blanked.
                if (value != null)
                    SetValue(value);
                else
                    if ((this is ETextBox) || (this is ERichTextBox))
                        SetValue("");

                // A select control with no bound value writes its current selection back, so
                // object and display agree.
                if ((value == null) && (this is ESelectCtrl))
                {
                    try
                    {
                        // keeps FormState-Database in sync...
                        // was in: IEFoundationListBox.FromBindingObject()
                        ToBindingObject();
                    }
                    catch (Exception) { /* nothing! (would mess-up closing of EForm) */ }
                }
            }
        }

        /// <summary>
        /// method to show all bound values and call the ModifiedHandler afterwards
        /// </summary>
        public void FromBindingObject(bool callModifiedHandler)
        {
            // Called with fromEventHandler false, so only this control's own handlers run, never
            // the binding-object handlers.
            FromBindingObject();
            CallModifiedHandler(false, false);
        }

        #region Dummy functions that should not be called but need to compile

        /// <summary>
        /// method to obtain contents of control
        /// </summary>
        protected internal virtual object GetValue()
        {
            // Subclasses must override; the base logs a SEVERE error and yields null.
            EError.Error(Err.SEVERE, "EBaseCtrl.GetValue() should never be called. Override in this fromType: "
              + this.GetType()?.ToString());
            return null;
        }
        /// <summary>
        /// property to obtain contents of control
        /// </summary>
        public object Value
        {
            get { return GetValue(); }
        }
        /// <summary>
        /// indicates that the modified handler hooked to this control triggers recalculation
        /// </summary>
        private bool triggersCalculation = true;
        public bool TriggersCalculation
        {
            get { return triggersCalculation; }
            set { triggersCalculation = value; }
        }
        /// <summary>
        /// method to set contents of control
        /// </summary>
        protected internal virtual void SetValue(object value)
        {
            EError.Error(Err.SEVERE, "EBaseCtrl.SetValue() should never be called. Override in this fromType: " 
                + this.GetType()?.ToString());
        }
        /// <summary>
        /// method to clear contents of control
        /// </summary>
        protected internal virtual void Clear()
        {
            EError.Error(Err.SEVERE, "EBaseCtrl.Clear() should never be called. Override in this fromType: "
                + this.GetType()?.ToString());
        }

        #endregion Dummy functions that should not be called but need to compile

        #region Strongly typed Get and Set

        internal T Get<T>()
        {
            object o = this.GetValue();
            // Unboxing needs exactly T: a boxed double cannot come out as int, and null fails for
            // value types.
            return (T)o;
        }
        internal void Set<T>(T value)
        {
            T oldval = this.Get<T>();

            // value must not be null for reference types. Nothing happens when the value is
            // unchanged; otherwise the control, the binding object and the handlers are updated in
            // that order.
            bool changed = !value.Equals(oldval);

            if (changed)
            {
                SetValue((object)value);
                ToBindingObject();
                // A programmatic change, so binding-object handlers are not called.
                CallModifiedHandler(false, TriggersCalculation);
            }
        }

        #endregion Strongly typed Get and Set

        /// <summary>
        /// Static and shared by all controls. A control already inside CallModifiedHandler is in
        /// this set, so a re-entrant call for it is skipped and reports true.
        /// </summary>
        internal static Dictionary<EBaseCtrl, object> recursionSet = new Dictionary<EBaseCtrl, object>();
        /// <summary>
        /// Nesting depth of CallModifiedHandler calls across all controls; binding-object handlers
        /// run only at depth 1.
        /// </summary>
        private static int modifiedCallCount = 0;

        /// <summary>
        /// method to call modified-handler, override if custom-checking places are needed
        /// </summary>
        internal bool CallModifiedHandler(bool fromEventHandler, bool triggerCalculation)
        {
            bool ret = true;

            if (!recursionSet.ContainsKey(this))
            {
                modifiedCallCount++;
                recursionSet.Add(this, this);

                try
                {
                    if (this._ModifiedHandler != null)
                    {
                        ret = this._ModifiedHandler(this);
                    }

                    // Do not call ModifiedHandler, if set directly in a case for the second time ("event/handler-jerking" problem!, since 5.005)
                    if ((modifiedCallCount <= 1) && fromEventHandler)
                    {
                        // Example: control A's handler changes control B, whose Validating calls
                        // in here. B runs at depth 2, so only A reports the binding object as
                        // modified.
                        CallBindingObjectModifiedHandler(triggerCalculation);
                    }
                }
                finally
                {
                    // In finally, so a throwing handler still leaves the depth and the set as they
                    // were before.
                    modifiedCallCount--;
                    recursionSet.Remove(this);
                }
            }

            // A skipped re-entrant call returns true, so it never cancels validation.
            return ret;
        }

        /// <summary>
        /// restores to original value
        /// </summary>
        /// <returns>Returns true if the original control and value are equal (so, control is inside the tolerance from origValue).<c>false</c> if both are unequal.</returns>
        internal bool RestoreFromOrigValue()
        {
			object curValue = GetValue();

            // Returns true when nothing had to be restored, or when the restored value is null or
            // passes the tolerance test.
            if (!object.Equals(curValue, origValue))
            {
                this.SetValue(origValue);
                
                bool res = (origValue == null || ValueEqualsWithTolerance(origValue));

                return res;
            }
            else
            {
                // control not modified. but if ctrl has a value of a MemberInfo-object with a tolerance setId > 0, it's  value may not be equal, but still no restoring is required
                return true;
            }
        }

        // override this method to control the tolerance check 
        protected virtual bool ValueEqualsWithTolerance(object origValue)
        {
            object curValue = GetValue();

            // A null current value always counts as equal.
            return curValue == null || curValue.Equals(origValue);
        }
    }
}
