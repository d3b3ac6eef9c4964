namespace Torleren.Common
{
    /// <summary>
    /// A TimeLimitedTask delegate represents a method that the managed thread pool executes
    /// with a specified maximum time to run. If the task completes within the specified 
    /// time, it is considered to have completed succesfully.
    /// </summary>
    public delegate void TimeLimitedMethod();
}
