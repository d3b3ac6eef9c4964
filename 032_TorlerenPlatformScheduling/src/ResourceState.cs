/*
 * Describes one named state of a resource for one demand response mode. It holds the owning
 * resource, an optional pre-state name, a delay, entry and continuous commands, a frequency, a
 * priority and the DR mode, all fixed by the constructor. The pre-state is resolved through the
 * owning resource each time it is read. Equality follows the name alone, ignoring case, so
 * variants of one state for different DR modes compare equal.
 */
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;

namespace Torleren.Platform.Scheduling
{
    public class ResourceState : System.IEquatable<ResourceState>
    {
        #region Fields
        /// <summary>
        /// Only the name is stored. PreState resolves it on each read, so it reflects states added
        /// to or removed from the resource afterwards.
        /// </summary>
        private string _preStateName;
        #endregion //Fields

        #region Constructor
        public ResourceState(Resource resource, string name, string preState, string description, int delay, IScheduleCommand entryCommand, IScheduleCommand continuousCommand,
                            int frequency, int priority, int drMode)
        {
            Resource = resource;
            Name = name;
            _preStateName = preState;
            Description = description;
            Delay = delay;
            EntryCommand = entryCommand;
            ContinuousCommand = continuousCommand;
            Frequency = frequency;
            Priority = priority;
            DRMode = drMode;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Public getter for the owning resource
        /// </summary>
        public Resource Resource
        {
            get;
            private set;
        }

        /// <summary>
        /// Public getter for the state name
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the ResourceState instance as defined by the pre-state name string
        /// </summary>
        public ResourceState PreState
        {
            get
            {
                // Returns null when no name is set, and also when the resource has no container of
                // that name, through GetState.
                if (_preStateName == null)
                {
                    return null;
                }
                return Resource.GetState(_preStateName);
            }
        }

        public string Description
        {
            get;
            private set;
        }

        public int Delay
        {
            get;
            private set;
        }

        public IScheduleCommand EntryCommand
        {
            get;
            private set;
        }

        public IScheduleCommand ContinuousCommand
        {
            get;
            private set;
        }

        public int Frequency
        {
            get;
            private set;
        }

        /// <summary>
        /// ResolvedScheduleEntry compares this on the first state of a schedule's DRStates, and the
        /// higher value ranks first.
        /// </summary>
        public int Priority
        {
            get;
            private set;
        }

        /// <summary>
        /// The demand response mode of this state.  0 means not a demand response state.
        /// Negative values not allowed (drModes must match in a pre-state and its state).
        /// </summary>
        public int DRMode
        {
            get;
            private set;
        }
        #endregion

        #region System.IEquatable<ResourceState>
        public bool Equals(ResourceState that)
        {
            if (that == null)
                return false;

            //need to do this because the equality is overriden
            return string.Compare(Name, that.Name, true) == 0;
        }

        public override bool Equals(object obj)
        {
            return obj is ResourceState && Equals((ResourceState)obj);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public static bool operator ==(ResourceState a, ResourceState b)
        {
            // The reference check makes two nulls equal, and the object casts keep the null tests
            // from recursing into this operator.
            if (System.Object.ReferenceEquals(a, b))
                return true;

            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(ResourceState a, ResourceState b)
        {
            return !(a == b);
        }
        #endregion
    }
}
