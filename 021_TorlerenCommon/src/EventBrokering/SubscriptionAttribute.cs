/*
 * Marks a method as a handler for a named topic. AllowMultiple lets one method carry several
 * topics, and the one-argument form uses ThreadOption.Publisher.
 */
using System;

namespace Torleren.Common.EventBrokering
{
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
  public sealed class SubscriptionAttribute : Attribute
  {
    public SubscriptionAttribute( string topic )
      : this( topic, ThreadOption.Publisher )
    {
    }

    public SubscriptionAttribute( string topic, ThreadOption threadOption )
    {
      // A null or empty topic fails at construction, so every instance has a usable Topic.
      ArgumentCheck.IsNotNullOrEmpty( topic, "topic" );

      Topic = topic;
      ThreadOption = threadOption;
    }

    public string Topic { get; private set; }
    public ThreadOption ThreadOption { get; private set; }
  }
}
