using System.Collections.Generic;

namespace JaldeMex.TimeSchedulerControls.DataModels
{
    public delegate void LoadedEventHandler<T>(List<T> items);

    /// <summary>
    /// Loads a list of items and hands it to the given handler once read.
    /// </summary>
    public interface ILoader<T>
    {
        void Load(LoadedEventHandler<T> loaded);
    }
}
