/*
 * Models one node in a tree of equipment resources. A node links to its parent and children and
 * holds named DRStates containers, a default state name, an operating mode, a manual state name
 * and a demand response mode, all published as named fields. SetProperty parses text commands into
 * the public setters. These call internal overloads that update this node, recurse into the
 * children with inherited set, and raise one event on the starting node. Identity, hashing,
 * ordering and the synchronisation key all use the dotted full name.
 */
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torleren.Platform.Scheduling
{
    public delegate void ResourceModeChangedEventHandler();
    public delegate void ResourceStateChangedEventHandler();
    public delegate void ResourceDRModeChangedEventHandler();

    public class Resource : FieldsManager, IEquatable<Resource>, IComparable<Resource>, ISynchronisable<string>
    {
        #region Fields
        internal static readonly string NameFieldName = "name";
        internal static readonly string DescriptionFieldName = "description";
        internal static readonly string ModeFieldName = "mode";
        internal static readonly string StateFieldName = "state";
        internal static readonly string DRModeFieldName = "drmode";
        internal static readonly string DefaultStateFieldName = "defaultstate";
        internal static readonly string ModifiedTimeFieldName = "modifiedtime";
        /// <summary>
        /// The seven field names AddFields registers, in the same order.
        /// </summary>
        internal static readonly string[] FieldNames = new string[] { NameFieldName, DescriptionFieldName, ModeFieldName, StateFieldName, DRModeFieldName, DefaultStateFieldName, ModifiedTimeFieldName };

        /// <summary>
        /// Manual is set on a node by a direct call. ManualInherited is taken on when an ancestor's
        /// manual mode is pushed down to the node. Automatic leaves the manual state cleared.
        /// </summary>
        public enum OperatingMode
        {
            Invalid = -1,
            Automatic = 0,
            ManualInherited = 1,
            Manual = 2
        }

        /// <summary>
        /// These events are raised by the public setters on the node where the change started.
        /// Nodes changed by propagation raise nothing.
        /// </summary>
        public event ResourceModeChangedEventHandler ResourceModeChanged;

        public event ResourceStateChangedEventHandler ResourceStateChanged;

        public event ResourceDRModeChangedEventHandler ResourceDRModeChanged;

        private Resource _parent;

        private List<Resource> _children = new List<Resource>();

        /// <summary>
        /// State containers keyed by state name, ignoring case. Each DRStates groups the variants
        /// of one state by demand response mode.
        /// </summary>
        private Dictionary<string, DRStates> _states = new Dictionary<string, DRStates>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Name of the default state. Null marks the resource as virtual.
        /// </summary>
        private string _defaultState;

        private OperatingMode _mode;

        /// <summary>
        /// Name of the manual state. SetMode clears it whenever the mode leaves both manual modes.
        /// </summary>
        private string _manualState;
        #endregion //Fields

        #region Constructor
        public Resource(string name, Resource parent)
        {
            Name = name;
            _parent = parent;
            _mode = OperatingMode.Automatic;
            // Fields are registered with the full name, so the parent must already be assigned.
            // Description, the default state and ModifiedTime are still unset at this point.
            AddFields();
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        /// Only this node's own segment; FullName prepends the ancestors.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            set;
        }

        public List<Resource> Children
        {
            get { return _children; }
        }

        public Resource Parent
        {
            get { return _parent; }
        }
        #endregion //Properties

        #region Public Methods
        /// <summary>
        /// Gets the DRStates with the specified name
        /// </summary>
        /// <param name="name">The name of the drstates to get</param>
        /// <returns>A DRStates instance</returns>
        public DRStates GetDRStates(string name)
        {
            DRStates states = null;
            // TryGetValue leaves states null on a miss, and the key lookup ignores case.
            _states.TryGetValue(name, out states);

            return states;
        }

        /// <summary>
        /// Gets the ResourceState with the specified name
        /// </summary>
        /// <param name="name">The name of the state to get</param>
        /// <returns>An instance of type ResourceState</returns>
        public ResourceState GetState(string name)
        {
            // Null when no container has the name. Otherwise DRStates decides which variant is
            // returned.
            DRStates drStates = GetDRStates(name);
            if (drStates != null)
                return drStates.GetState();
            else
                return null;
        }

        /// <summary>
        /// Creates an empty container only if none exists. This lets ResolvedScheduleEntry.Clone
        /// bind to a state name this resource never defined. An existing container is left
        /// untouched.
        /// </summary>
        public void AddEmptyState(string name)
        {
            DRStates states = GetDRStates(name);
            if (states == null)
            {
                states = new DRStates(name, this);
                _states.Add(name, states);
            }
        }

        public void AddState(ResourceState state)
        {
            // The container is created under the state's own name on first use.
            DRStates states = GetDRStates(state.Name);
            if (states == null)
            {
                states = new DRStates(state.Name, this);
                _states.Add(state.Name, states);
            }

            //add the new state and sort the states
            states.AddState(state);
        }

        /// <summary>
        /// Removes one demand response variant. Once no variants remain, the whole name is dropped,
        /// so GetDRStates and ContainsState then treat it as absent.
        /// </summary>
        public void RemoveState(string name, int drMode)
        {
            DRStates states = GetDRStates(name);
            if (states != null)
            {
                states.Remove(drMode);
                if (states.Count == 0)
                    _states.Remove(name);
            }
        }

        /// <summary>
        /// Removes the drMode variant stored under name, then adds newState under its own name,
        /// which need not equal name.
        /// </summary>
        public void ModifyState(string name, int drMode, ResourceState newState)
        {
            DRStates states = GetDRStates(name);
            if (states != null)
                states.Remove(drMode);

            AddState(newState);
        }

        public bool ContainsState(string name)
        {
            DRStates states = GetDRStates(name);
            // An existing but empty container counts as absent.
            return states != null && states.Count > 0;
        }

        /// <summary>
        /// Gets the default State for this resource. If this resource has no default state, it returns null.
        /// </summary>
        public DRStates DefaultState
        {
            get
            {
                DRStates state = null;

                // Null when no default is named, and also when the named container is missing or
                // empty.
                if (_defaultState != null)
                {
                    DRStates states = GetDRStates(_defaultState);
                    if (states != null && states.Count > 0)
                        state = states;
                }
                return state;
            }
        }

        /// <summary>
        /// Gets the mode for this resource
        /// </summary>
        public OperatingMode Mode
        {
            get { return _mode; }
        }

        /// <summary>
        /// Gets the current manual state with its demand response modes for this resource.
        /// If the resource is not in manual mode, it returns null.
        /// </summary>
        public DRStates ManualState
        {
            get
            {
                DRStates state = null;
                // Outside both manual modes this returns null, even if a name is stored.
                if (Mode == Resource.OperatingMode.Manual || Mode == Resource.OperatingMode.ManualInherited)
                {
                    if (_manualState != null)
                    {
                        DRStates states = GetDRStates(_manualState);
                        if (states != null && states.Count > 0)
                            state = states;
                    }
                }
                return state;
            }
        }

        /// <summary>
        /// Gets the current demand response mode this resource is in.
        /// 0 == not on a DR schedule.  Negative values not allowed; that's an error.
        /// </summary>
        public int DRMode { get; private set; }

        /// <summary>
        /// Gets the last modified time of the resource
        /// </summary>
        public Timestamp ModifiedTime { get; private set; }

        /// <summary>
        /// Gets the full name including parent resources, separated by a period
        /// </summary>
        public string FullName()
        {
            // Rebuilds the name by recursing to the root on every call. For example, Plant, then
            // Line1, then Press gives Plant.Line1.Press.
            if (_parent == null)
            {
                return Name;
            }
            return _parent.FullName() + "." + Name;
        }

        public void SetDefaultState(string defaultState)
        {
            // Passing null makes the resource virtual, because IsVirtual only tests this name.
            _defaultState = defaultState;
            UpdateFieldData(DefaultStateFieldName, _defaultState);
        }

        /// <summary>
        /// Sets the state of the resource.
        /// </summary>
        /// <param name="fieldName">what to set on the resource</param>
        /// <param name="fieldValue">the new value</param>
        public Error SetProperty(string fieldName, string fieldValue, bool commandFromUser, Timestamp modifiedTime)
        {
            Error err = Error.NoError;

            // Field names compare ignoring case, and mode values are the enum's integers. A user
            // command may not ask for ManualInherited, because only propagation sets it. For
            // example, "2" selects Manual, while "1" with commandFromUser true or the text "abc"
            // gives InvalidResourceOperatingMode.
            if (string.Compare(fieldName, ModeFieldName, true) == 0)
            {
                int newMode = -1;
                if (int.TryParse(fieldValue, out newMode))
                {
                    if (Enum.IsDefined(typeof(OperatingMode), newMode))
                    {
                        if (commandFromUser && newMode == (int)OperatingMode.ManualInherited)
                        {
                            //ManualInherited mode can not be set by user.
                            err = Error.InvalidResourceOperatingMode;
                        }
                        else
                        {
                            Logger.Write(string.Format("Equipment:{0}, mode changed from {1} to {2}", FullName(), Enum.GetName(typeof(OperatingMode), Mode),
                            Enum.GetName(typeof(OperatingMode), newMode)), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
                            err = SetMode((OperatingMode)newMode, modifiedTime);
                        }

                    }
                    else
                    {
                        err = Error.InvalidResourceOperatingMode;
                    }
                }
                else
                {
                    err = Error.InvalidResourceOperatingMode;
                }

            }
            else if (string.Compare(fieldName, StateFieldName, true) == 0)
            {
                Logger.Write(string.Format("Equipment:{0}, manual state changed from {1} to {2}", FullName(), ManualState, fieldValue), 0,
               TraceEventType.Information, Scheduler.ComponentNameScheduler);
                // No checks happen here. SetManualState rejects wrong modes and unknown names
                // itself.
                err = SetManualState(fieldValue, modifiedTime);
            }
            else if (string.Compare(fieldName, DRModeFieldName, true) == 0)
            {
                int value = 0;
                if (int.TryParse(fieldValue, out value))
                {
                    // Zero means no demand response. Negative values are refused here, and
                    // SetDRMode checks them again.
                    if (value >= 0)
                    {
                        Logger.Write(string.Format("Equipment:{0}, demand response mode changed from {1} to {2}", FullName(), DRMode, fieldValue), 0,
                    TraceEventType.Information, Scheduler.ComponentNameScheduler);
                        err = SetDRMode(value, modifiedTime);
                    }
                    else
                    {
                        err = Error.InvalidResourceDRMode;
                    }
                }
                else
                {
                    err = Error.InvalidResourceDRMode;
                }

            }
            else
            {
                err = Error.InvalidResourceProperty;
            }

            // Every failure path, including an unknown field name, is logged once here at
            // Information level.
            if (err != Error.NoError)
            {
                Logger.Write(string.Format("Equipment:{0}, SetProperty on {1} to {2} FAILED (err={3})", FullName(), fieldName, fieldValue, err), 0,
                            TraceEventType.Information, Scheduler.ComponentNameScheduler);
            }

            return err;
        }

        public Error SetMode(OperatingMode mode, Timestamp modifiedTime)
        {
            // Runs as a direct, non-inherited change.
            Error error = SetMode(mode, false, modifiedTime);
            // Raised whatever the result, including after a rejected change.
            if (ResourceModeChanged != null)
                ResourceModeChanged();
            return error;
        }

        public Error SetManualState(string state, Timestamp modifiedTime)
        {
            Error error = SetManualState(state, false, modifiedTime);
            if (ResourceStateChanged != null)
                ResourceStateChanged();
            return error;
        }

        public Error SetDRMode(int drMode, Timestamp modifiedTime)
        {
            Error error = Error.NoError;
            error = SetDRMode(drMode, false, modifiedTime);
            if (ResourceDRModeChanged != null)
                ResourceDRModeChanged();
            return error;
        }

        /// <summary>
        /// Called by resource tree during shrink operation.
        /// </summary>
        public void MakeVirtual()
        {
            // Clearing the default name makes IsVirtual true. The mode, the manual state name and
            // the DR mode are kept.
            _defaultState = null;
            _states.Clear();
        }

        public bool IsVirtual()
        {
            // True for path nodes created only as ancestors, and for nodes emptied by MakeVirtual.
            return _defaultState == null;
        }

        public bool IsEqualOrParent(Resource parent)
        {
            // Walks up through each ancestor using == on full names. The result is true when the
            // argument is this node or one of its ancestors.
            if (this == parent)
                return true;

            return Parent != null ? Parent.IsEqualOrParent(parent) : false;
        }

        public bool Equals(Resource that)
        {
            if (that == null)
                return false;

            //need to do this because the equality is overriden
            return FullName() == that.FullName();
        }

        public override bool Equals(object obj)
        {
            return obj is Resource && Equals((Resource)obj);
        }

        public override int GetHashCode()
        {
            // Matches Equals, since both derive from the full name.
            return FullName().GetHashCode();
        }

        public static bool operator ==(Resource a, Resource b)
        {
            // The reference check makes two nulls equal. The casts to object keep the null tests
            // from recursing into this operator.
            if (Object.ReferenceEquals(a, b))
                return true;

            if (((object)a == null) || ((object)b == null))
                return false;

            return a.FullName() == b.FullName();
        }

        public static bool operator !=(Resource a, Resource b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Defines the sort order of resources. 
        /// this won't affect the sorting of child resources, which are the item over the list.
        /// </summary>
        public int CompareTo(Resource that)
        {
            // Culture-sensitive order of full names, so a parent sorts before its own children,
            // e.g. Plant before Plant.Line1. A null argument throws.
            return FullName().CompareTo(that.FullName());
        }
        #endregion

        #region Private Methods
        internal string GetInheritedState(Resource resource)
        {
            // Walks up from resource to the nearest ancestor in Manual mode and returns that
            // ancestor's manual state name. Each node on the way must be in a manual mode,
            // otherwise this throws. Only the argument is used, not this instance.
            if (resource.Mode != OperatingMode.Manual && resource.Mode != OperatingMode.ManualInherited)
            {
                throw new InvalidOperationException(string.Format("The state of {0} resource is not manual", resource.FullName()));
            }

            if (resource.Mode == OperatingMode.Manual)
            {
                return resource._manualState;
            }

            return GetInheritedState(resource.Parent);
        }

        internal Error SetMode(OperatingMode mode, bool inherited, Timestamp modifiedTime)
        {
            // A Manual node ignores modes pushed down from its parent, so its subtree keeps its
            // own setting. A direct request for Automatic under a manual parent becomes
            // ManualInherited instead. Example: the parent is Manual with state Off and the child
            // is Manual. Setting the child to Automatic makes it ManualInherited with state Off.
            if (Mode == OperatingMode.Manual)
            {
                //if setting to manual depend on if the parent state is manual or not
                if (inherited)
                {
                    return Error.NoError;
                }
                else if (mode == OperatingMode.Automatic && Parent != null
                            && (Parent.Mode == OperatingMode.Manual || Parent.Mode == OperatingMode.ManualInherited))
                {
                    mode = OperatingMode.ManualInherited;
                    _mode = OperatingMode.ManualInherited;
                    SetManualState(GetInheritedState(Parent), true, modifiedTime);
                }
            }
            else if (Mode == OperatingMode.ManualInherited)
            {
                //ManualInherited state can not set to Automatic by user.
                if (mode == OperatingMode.Automatic && !inherited)
                {
                    // Only propagation may return a ManualInherited node to Automatic; a direct
                    // request is refused.
                    return Error.ResourceInManualInheritedMode;
                }
            }

            // From here on the change is accepted, so the timestamp is stored before the mode.
            ModifiedTime = modifiedTime;

            // A Manual mode arriving from the parent becomes ManualInherited here. Any other value
            // is stored as given, so an Automatic pushed from the parent clears a ManualInherited
            // child.
            if (mode == OperatingMode.Manual && inherited == true)
            {
                //Manual state inherited from parent
                _mode = OperatingMode.ManualInherited;
            }
            else
            {
                _mode = mode;
            }

            if (_mode != OperatingMode.Manual && _mode != OperatingMode.ManualInherited)
            {
                //Change from manual to automatic, set manual state to null.
                _manualState = null;
            }
            UpdateFieldData(ModeFieldName, (int)Mode);
            UpdateFieldData(ModifiedTimeFieldName, ModifiedTime.ToString());

            // Children receive the possibly adjusted mode with inherited set. The first child
            // error stops the loop and is returned, so later siblings stay unchanged.
            foreach (Resource child in Children)
            {
                Error e = child.SetMode(mode, true, modifiedTime);
                if (e != Error.NoError)
                {
                    return e;
                }
            }

            return Error.NoError;
        }

        internal Error SetManualState(string state, bool inherited, Timestamp modifiedTime)
        {
            Error error = Error.NoError;
            // Checks run in this order. A node in neither manual mode refuses, and a
            // ManualInherited node refuses direct calls. A Manual node returns without change on
            // inherited calls, keeping its own state. Only direct calls require the name to exist,
            // and null passes through to clear the state.
            if (Mode != OperatingMode.Manual && Mode != OperatingMode.ManualInherited)
            {
                error = Error.ResourceNotInManualMode;
                return error;
            }

            if (Mode == OperatingMode.ManualInherited && !inherited)
            {
                error = Error.ResourceInManualInheritedMode;
                return error;
            }

            if (Mode == OperatingMode.Manual)
            {
                if (inherited)
                {
                    //the parent resource was set by user, this resource inherited the status, no need to set.
                    return error;
                }
            }

            if (state != null && GetDRStates(state) == null && !inherited)
            {
                error = Error.UnknownState;
                return error;
            }

            ModifiedTime = modifiedTime;

            _manualState = state;
            // The published value is the resolved ManualState. A name with no non-empty container
            // on this node, such as an inherited one, therefore publishes an empty string while
            // _manualState keeps the name.
            UpdateFieldData(StateFieldName, ManualState != null ? ManualState.Name : "");
            UpdateFieldData(ModifiedTimeFieldName, ModifiedTime.ToString());

            // Child results are ignored. Automatic children answer ResourceNotInManualMode and are
            // skipped, while ManualInherited children take the state and pass it further down.
            foreach (Resource child in Children)
            {
                //Children of manual resource will be in manual inherited mode.
                child.SetManualState(state, true, modifiedTime);
            }

            return error;
        }

        private Error SetDRMode(int drMode, bool inherited, Timestamp modifiedTime)
        {
            Error error = Error.NoError;

            // Unlike the mode and the manual state, the DR mode is forced onto each child with no
            // inherited check. The first child error ends the loop, but this node's fields are
            // still updated below.
            if (drMode >= 0)
            {
                ModifiedTime = modifiedTime;
                DRMode = drMode;

                foreach (Resource child in Children)
                {
                    error = child.SetDRMode(drMode, true, modifiedTime);
                    if (error != Error.NoError)
                        break;
                }
                UpdateFieldData(DRModeFieldName, DRMode);
                UpdateFieldData(ModifiedTimeFieldName, ModifiedTime.ToString());
            }
            else
            {
                error = Error.InvalidResourceDRMode;
            }

            return error;
        }

        private void AddFields()
        {
            // Called from the constructor. Later changes reach the fields through UpdateFieldData.
            AddFieldData(NameFieldName, FullName());
            AddFieldData(DescriptionFieldName, Description);
            AddFieldData(ModeFieldName, (int)Mode);
            AddFieldData(StateFieldName, ManualState != null ? ManualState.Name : "");
            AddFieldData(DRModeFieldName, DRMode);
            AddFieldData(DefaultStateFieldName, _defaultState);
            AddFieldData(ModifiedTimeFieldName, ModifiedTime.ToString());
        }
        #endregion //Private Methods

        #region ISynchronisable<string>
        public string GetKey()
        {
            // The full name serves as the synchronisation key. The key and the modified time are
            // read-only, because both setters throw NotSupportedException.
            return FullName();
        }

        public void SetKey(string value)
        {
            throw new NotSupportedException();
        }

        public Timestamp GetModifiedTime()
        {
            return ModifiedTime;
        }

        public void SetModifiedTime(Timestamp value)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
