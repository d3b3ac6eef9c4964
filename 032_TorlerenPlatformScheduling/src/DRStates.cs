using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Torleren.Platform.Logging;

namespace Torleren.Platform.Scheduling
{
	/// <summary>
	/// The DRStates class is a container for states indexed by DR modes.  It is
	/// a simple sorted dictionary with a name which is flatteded by the owning 
	/// enity disambiguate the levels from different entities.
	/// </summary>
	public class DRStates : SortedDictionary<int, ResourceState>, IEquatable<DRStates>
	{
		/// <summary>
		/// Keys sort highest first, so enumeration visits DR modes from the highest down.
		/// </summary>
		public DRStates(string name, Resource resource) : base(new DescendingComparer<int>())
		{
			Name = name;
			Resource = resource;
		}

		/// <summary>
		/// Name of the property to be flattened.
		/// </summary>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// The owning enity for logging
		/// </summary>
		public Resource Resource
		{
			get;
			set;
		}

		/// <summary>
		/// Get the correct state based on the current DR mode.  If an exact
		/// state for the mode is not found, the dictionary is browsed for the
		/// next lower state.
		/// </summary>
		/// <returns>The current state</returns>
		public ResourceState GetState()
		{
			ResourceState state = null;

			// Resource must be set before this is called; a null Resource throws here.
			int mode = Resource.DRMode;
			if (TryGetValue(mode, out state))
			{
				return state;
			}

			// Keys run highest first, so the first key below the mode is the nearest lower one.
			// With states at 3, 1 and 0 and mode 2, state 1 is returned.
			foreach (KeyValuePair<int, ResourceState> currState in this)
			{
				if (currState.Key < mode)
				{
					state = currState.Value;
					return state;
				}
			}

			// Reached when every key is above the current mode, or when the dictionary is empty.
			Logger.Write(
				string.Format(
					"Equipment:{0}, GetState for State {1} DR mode {2} does not exist", 
					Resource.FullName(),
					Name,
					mode),
				0,
				TraceEventType.Error, Scheduler.ComponentNameScheduler);
			return null;
		}

		/// <summary>
		/// Add a resource state. The state is added indexed by its DR mode.
		/// </summary>
		/// <param name="state">State to be added.</param>
		public void AddState(ResourceState state)
		{
			// A second state with the same DR mode replaces the first rather than throwing.
			this[state.DRMode] = state;
		}

		/// <summary>
		/// XOR of the value hashes ignores order, so equal contents hash alike whatever order they
		/// were added in.
		/// </summary>
		public override int GetHashCode()
		{
			int hashAccumulator = 0;

			foreach (ResourceState state in this.Values)
			{
				hashAccumulator ^= state.GetHashCode();
			}

			return hashAccumulator;
		}

		public bool Equals(DRStates other)
		{
			if (other == null || Count != other.Count)
			{
				return false;
			}

			foreach (KeyValuePair<int, ResourceState> thisState in this)
			{
				ResourceState thisValue = thisState.Value;
				ResourceState otherValue = null;
				// The != compares references unless ResourceState overloads the operator.
				if (!other.TryGetValue(thisState.Key, out otherValue) 
					|| thisValue != otherValue)
				{
					return false;
				}
			}

			return true;
		}
	}
}
