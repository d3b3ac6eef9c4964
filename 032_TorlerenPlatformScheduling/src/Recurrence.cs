using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Torleren.Platform.PSI;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// A Recurrence object describes the frequency that an event occurs.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Used variabled added for javascript marshalling")]
    public class Recurrence
    {
        /// <summary>
        /// Defines the different frequency types that a <see cref="Recurrence"/> object can have.
        /// </summary>
        public enum RecurrenceFrequency
        {
            /// <summary>
            /// Invalid.
            /// </summary>
            Invalid = -1,

            /// <summary>
            /// Not recurring.
            /// </summary>
            None = 0,

            /// <summary>
            /// Occurs on specific seconds.
            /// </summary>
            Secondly = 1,

            /// <summary>
            /// Occurs on specific minutes.
            /// </summary>
            Minutely = 2,

            /// <summary>
            /// Occurs on specific hours.
            /// </summary>
            Hourly = 3,

            /// <summary>
            /// Occurs on specific days.
            /// </summary>
            Daily = 4,

            /// <summary>
            /// Occurs on specific weeks.
            /// </summary>
            Weekly = 5,

            /// <summary>
            /// Occurs on specific months.
            /// </summary>
            Monthly = 6,

            /// <summary>
            /// Occurs on specific years.
            /// </summary>
            Yearly = 7,

            /// <summary>
            /// Occcurs on specific special days.
            /// </summary>
            SpecialDays = 8
        }

        /// <summary>
        /// Defines the days of the week.
        /// </summary>
        [Flags]
        public enum RecurrenceDays
        {
            /// <summary>
            /// None of the days.
            /// </summary>
            None = 0,

            /// <summary>
            /// Sunday.
            /// </summary>
            Sunday = 1,

            /// <summary>
            /// Monday.
            /// </summary>
            Monday = 2,

            /// <summary>
            /// Tuesday.
            /// </summary>
            Tuesday = 4,

            /// <summary>
            /// Wednesday.
            /// </summary>
            Wednesday = 8,

            /// <summary>
            /// Thursday.
            /// </summary>
            Thursday = 16,

            /// <summary>
            /// Friday.
            /// </summary>
            Friday = 32,

            /// <summary>
            /// Saturday.
            /// </summary>
            Saturday = 64,

            /// <summary>
            /// Everyday.
            /// </summary>
            Everyday = 127,

            /// <summary>
            /// Weekdays.
            /// </summary>
            Weekdays = 62,

            /// <summary>
            /// Weekend days.
            /// </summary>
            Weekenddays = 65
        }

        /// <summary>
        /// Defines a recurrence type.
        /// </summary>
        public enum RecurrenceSpecialDaysIncluded
        {
            /// <summary>
            /// No Special Days.
            /// </summary>
            None = 0,

            /// <summary>
            /// All Special Days.
            /// </summary>
            All = 1,

            /// <summary>
            /// Selected Special Days.
            /// </summary>
            Selected = 2
        }

        /// <summary>
        /// Invalid time stamp value.
        /// </summary>
        public readonly long AlternatifInvalidTimestamp;

        /// <summary>
        /// The day of week mask.
        /// </summary>
        private RecurrenceDays _dayOfWeekMask;

        /// <summary>
        /// The special days included.
        /// </summary>
        private RecurrenceSpecialDaysIncluded _specialDaysIncluded;

        /// <summary>
        /// The frequency.
        /// </summary>
        private RecurrenceFrequency _frequency;

        /// <summary>
        /// The invalidated event.
        /// </summary>
        private EventHandler invalidated;

        /// <summary>
        /// The month of year.
        /// </summary>
        private int _monthOfYear = 1;

        /// <summary>
        /// The day of month.
        /// </summary>
        private int _dayOfMonth = 1;

        /// <summary>
        /// The interval.
        /// </summary>
        private int _interval = 1;

        /// <summary>
        /// The day ordinal.
        /// </summary>
        private int _dayOrdinal = 1;

        /// <summary>
        /// The day of week.
        /// </summary>
        private int _dayOfWeek = 1;

        /// <summary>
        /// The max recurrences.
        /// </summary>
        private int _maxRecurrences = 1;

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        /// <value>The frequency.</value>
        public RecurrenceFrequency Frequency
        {
            get
            {
                return this._frequency;
            }

            private set
            {
                if (Enum.IsDefined(typeof(RecurrenceFrequency), value))
                {
                    this._frequency = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Frequency");
                }
            }
        }

        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>The interval.</value>
        public int Interval
        {
            get
            {
                return this._interval;
            }

            private set
            {
                if (this.Frequency != RecurrenceFrequency.None && this.Frequency != RecurrenceFrequency.Invalid && value <= 0)
                {
                    throw new ArgumentOutOfRangeException("Interval");
                }

                if (this.Frequency == RecurrenceFrequency.Monthly && this.Interval >= 12)
                {
                    throw new ArgumentOutOfRangeException("Interval");
                }

                this._interval = value;
            }
        }

        /// <summary>
        /// Gets or sets the day of week.
        /// </summary>
        /// <value>The day of week.</value>
        public int DayOfWeek
        {
            get
            {
                return this._dayOfWeek;
            }

            private set
            {
                if (this._frequency == RecurrenceFrequency.Monthly || this._frequency == RecurrenceFrequency.Yearly)
                {
                    if (value < 1 && value > 7)
                    {
                        throw new ArgumentOutOfRangeException("Day of Week");
                    }
                }

                this._dayOfWeek = value;
            }
        }

        /// <summary>
        /// Gets or sets the day of week mask.
        /// </summary>
        /// <value>The day of week mask.</value>
        public RecurrenceDays DayOfWeekMask
        {
            get
            {
                return this._dayOfWeekMask;
            }

            private set
            {
                int dayOfWeekMask = (int)value;
                if (dayOfWeekMask >= (int)RecurrenceDays.None && dayOfWeekMask <= (int)RecurrenceDays.Everyday)
                {
                    this._dayOfWeekMask = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("DayOfWeekMask");
                }
            }
        }

        /// <summary>
        /// Gets or sets the max recurrences.
        /// </summary>
        /// <value>The max recurrences.</value>
        public int MaxRecurrences
        {
            get
            {
                return this._maxRecurrences;
            }

            private set
            {
                if (this.RecursUntil == -1)
                {
                    if (value == 0 || value < -1)
                    {
                        throw new ArgumentOutOfRangeException("Max Recurrences");
                    }
                }

                this._maxRecurrences = value;
            }
        }

        /// <summary>
        /// Gets or sets the recurs until.
        /// </summary>
        /// <value>The recurs until.</value>
        public Timestamp RecursUntil { get; private set; }

        /// <summary>
        /// Gets or sets the index (i.e. second/third) ordinal used for monthly or yearly recurrence that uses a combination of 'end of', day of week and month.
        /// </summary>
        /// <value>The day ordinal.</value>
        public int DayOrdinal
        {
            get
            {
                return this._dayOrdinal;
            }

            private set
            {
                if (this._frequency == RecurrenceFrequency.Monthly || this._frequency == RecurrenceFrequency.Yearly)
                {
                    if (value < -1 && value > 4)
                    {
                        throw new ArgumentOutOfRangeException("Day Ordinal");
                    }
                }

                this._dayOrdinal = value;
            }
        }

        /// <summary>
        /// Gets or sets the day of month.
        /// </summary>
        /// <value>The day of month.</value>
        public int DayOfMonth
        {
            get
            {
                return this._dayOfMonth;
            }

            private set
            {
                if (this._frequency == RecurrenceFrequency.Monthly || this._frequency == RecurrenceFrequency.Yearly)
                {
                    if (value < 1 && value > 31)
                    {
                        throw new ArgumentOutOfRangeException("Day of Month");
                    }
                }

                this._dayOfMonth = value;
            }
        }

        /// <summary>
        /// Gets or sets the month of year.
        /// </summary>
        /// <value>The month of year.</value>
        public int MonthOfYear
        {
            get
            {
                return this._monthOfYear;
            }

            private set
            {
                if (this._frequency == RecurrenceFrequency.Yearly && value < 1 && value > 12)
                {
                    throw new ArgumentOutOfRangeException("Month of Year");
                }

                this._monthOfYear = value;
            }
        }

        /// <summary>
        /// Gets or sets the special days categories.
        /// </summary>
        /// <value>The special days categories.</value>
        public SpecialDayCategories SpecialDayCategories { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating which Special Days are included in this recurrence.
        /// </summary>
        /// <value>The index of the category base.</value>
        public RecurrenceSpecialDaysIncluded SpecialDaysIncluded
        {
            get
            {
                return this._specialDaysIncluded;
            }

            private set
            {
                if (Enum.IsDefined(typeof(RecurrenceSpecialDaysIncluded), value))
                {
                    this._specialDaysIncluded = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("SpecialDaysIncluded");
                }
            }
        }

        /// <summary>
        /// Gets or sets the included special day categories.
        /// </summary>
        /// <value>The included special day categories.</value>
        public List<SpecialDayCategory> IncludedSpecialDayCategories { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Recurrence" /> class.
        /// </summary>
        /// <param name="frequency">See <see cref="RecurrenceFrequency"/>.</param>
        /// <param name="interval">Daily: Appointments will recur every x days where x = <paramref name="interval"/>. Use <see cref="RecurrenceDays.Weekdays"/> to include weekdays only not weekends.
        /// <para>Weekly: All the appointments that recur every x weeks where x = <paramref name="interval"/> will occur. Use <see cref="DayOfWeekMask"/> to specify the day(s) of the week on which the appointment will occur.</para>
        /// <para>Monthly: Appointments will recur every x months where x = <paramref name="interval"/> on day y where y = <paramref name="dayOfMonth"/>.</para>
        /// <para>Yearly: Appointments will recur every x years where x = <paramref name="interval"/> on day y in month z where y = <paramref name="dayOfMonth"/> and z = <paramref name="monthOfYear"/>.</para>
        /// </param>
        /// <param name="dayOfWeek">Monthly: All appointments which occur on a specific day of week (Monday, Tuesday, etc), on a specific month of the year. A separate start date must be used to define the year that the monthly 'display' commences.
        /// <para>Yearly: All appointments which occur on a specific week day of the month every year must use a separate start date to identify the first occurrence of the event. Example: To specify that an event recurs every year on the second Monday in April.</para></param>
        /// <param name="dayOfWeekMask">Bit mask of the day of the week, e.g. 57 = Sunday, Wednesday, Thursday and Friday. See <see cref="RecurrenceDays"/> for valid values.</param>
        /// <param name="maxRecurrences">The number of times a recurring event is repeated. -1 for repeat forever.</param>
        /// <param name="recursUntil">The time until this event recurs. This must have a valid value if <paramref name="maxRecurrences"/> is -1.</param>
        /// <param name="dayOrdinal">Monthly/Yearly: Indicates which week of the month to use a 1-based week ordinal for the month identified. Must be at least 1 and no more than the number of week in the month (which will vary with the month). Set this to -1 to specify, for example, 'end of' (i.e. last friday of the month). Requires <paramref name="dayOfWeek"/>.</param>
        /// <param name="dayOfMonth">Monthly/Yearly: The 1-based day number in the month identified. Set to use 'fixed day of month' method.</param>
        /// <param name="monthOfYear">Yearly: The 1-based index of the month, used to identify which month within the year this annual event occurs. Ignored if using monthly frequency.</param>
        /// <param name="specialDaysIncluded"><see cref="RecurrenceSpecialDaysIncluded"/>. Indicates whether to include special days in the recurrence pattern.</param>
        /// <param name="selectedCategories">A comma delimited list of user specified categories from the Special Days category collection to use when calculating special days for a given period. This is only used when <paramref name="specialDaysIncluded"/> is set to 'Selected'.</param>
        /// <param name="categories">Special Days Categories.</param>
        public Recurrence(RecurrenceFrequency frequency, int interval, int dayOfWeek, RecurrenceDays dayOfWeekMask, int maxRecurrences, Timestamp recursUntil, int dayOrdinal, int dayOfMonth, int monthOfYear, RecurrenceSpecialDaysIncluded specialDaysIncluded, string selectedCategories, SpecialDayCategories categories)
        {
            // Frequency is set first because the Interval, DayOfWeek, DayOrdinal, DayOfMonth and
            // MonthOfYear setters test it. For None or Invalid, every other field keeps its
            // default and IncludedSpecialDayCategories stays null.
            this.Frequency = frequency;

            if (this.Frequency != RecurrenceFrequency.None && this.Frequency != RecurrenceFrequency.Invalid)
            {
                this.Interval = interval;
                this.DayOfWeek = dayOfWeek;
                this.DayOfWeekMask = dayOfWeekMask;
                this.RecursUntil = recursUntil;
                this.DayOrdinal = dayOrdinal;
                this.DayOfMonth = dayOfMonth;
                this.MonthOfYear = monthOfYear;
                this.SpecialDayCategories = categories;
                // SpecialDayCategories is assigned before GetCategoriesList runs, because that
                // method looks up IDs in it.
                this.SpecialDaysIncluded = specialDaysIncluded;
                if (this.SpecialDaysIncluded == RecurrenceSpecialDaysIncluded.Selected)
                {
                    // GetCategoriesList may reset SpecialDaysIncluded to None when the list is
                    // null or empty. A request for Selected with no IDs therefore ends up as None
                    // with an empty list.
                    this.IncludedSpecialDayCategories = this.GetCategoriesList(selectedCategories);
                }
                else
                {
                    this.IncludedSpecialDayCategories = new List<SpecialDayCategory>();
                }

                // This must run before MaxRecurrences is set. Its setter only validates the count
                // when RecursUntil is -1, so the replacement has to be in place first.
                if (this.RecursUntil == this.AlternatifInvalidTimestamp)
                {
                    // Due to a marshalling call stack depth issue the CompareTo function
                    // doesn't register the AlternatifInvalidTimestamp as being a valid
                    // timestamp. Therefore we need to make sure we replace it before it
                    // reaches the comparisons below.
                    this.RecursUntil = (Timestamp)(-1L);
                }

                // -1 means repeat without a count limit. When RecursUntil is -1, 0 and values
                // below -1 are rejected.
                this.MaxRecurrences = maxRecurrences;
            }

            // This subscription runs for every frequency, including None and Invalid, so
            // categories must not be null.
            categories.SpecialDayCategoryDeleted += new SpecialDayCategoryDeletedEventHandler(this.SpecialDayCategoryDeleted);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Recurrence" /> class.
        /// </summary>
        /// <param name="recurrence">The recurrence.</param>
        public Recurrence(Recurrence recurrence)
        {
            if (recurrence != null)
            {
                // Frequency is copied first so that the setters that depend on it validate against
                // the copied value.
                this.Frequency = recurrence.Frequency;
                this.Interval = recurrence.Interval;
                this.DayOfWeek = recurrence.DayOfWeek;
                this.DayOfWeekMask = recurrence.DayOfWeekMask;
                // MaxRecurrences is set while RecursUntil still has its default, so its validation
                // sees that default rather than the copied value.
                this.MaxRecurrences = recurrence.MaxRecurrences;
                this.RecursUntil = recurrence.RecursUntil;
                this.DayOrdinal = recurrence.DayOrdinal;
                this.DayOfMonth = recurrence.DayOfMonth;
                this.MonthOfYear = recurrence.MonthOfYear;
                this.SpecialDaysIncluded = recurrence.SpecialDaysIncluded;
                // The categories are rebuilt through SpecialDayCategory.Create, and the copy
                // shares the source's IdGenerator and subscribes to its own categories.
                if (recurrence.SpecialDayCategories != null)
                {
                    this.SpecialDayCategories = new SpecialDayCategories(recurrence.SpecialDayCategories.IdGenerator);
                    foreach (SpecialDayCategory category in recurrence.SpecialDayCategories)
                    {
                        SpecialDayCategory newCategory = SpecialDayCategory.Create(category);
                        this.SpecialDayCategories.Add(newCategory);
                    }
                    this.SpecialDayCategories.SpecialDayCategoryDeleted += new SpecialDayCategoryDeletedEventHandler(this.SpecialDayCategoryDeleted);
                }

                // The included list holds the entries added to SpecialDayCategories above, so a
                // deletion there is found in it. One no longer among the categories is created
                // separately.
                if (recurrence.IncludedSpecialDayCategories != null)
                {
                    this.IncludedSpecialDayCategories = new List<SpecialDayCategory>();
                    foreach (SpecialDayCategory category in recurrence.IncludedSpecialDayCategories)
                    {
                        SpecialDayCategory newCategory;
                        if (!this.SpecialDayCategories.TryGetValue(category.Id, out newCategory))
                        {
                            newCategory = SpecialDayCategory.Create(category);
                        }
                        this.IncludedSpecialDayCategories.Add(newCategory);
                    }
                }
            }
        }

        /// <summary>
        /// Raised by the recurrence when it is known that the recurrence can not receive
        /// any more special day category updates.
        /// </summary>
        public event EventHandler Invalidated
        {
            // Synchronized locks on this instance for add and remove, so concurrent subscribers
            // cannot lose each other's handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.invalidated += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.invalidated -= value;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Recurrence other = obj as Recurrence;
            if ((Object)other == null)
            {
                return false;
            }

            // Special days are compared through their string form, so Selected lists with the same
            // IDs in a different order compare as unequal. RecursUntil is compared as a long.
            return this.Frequency == other.Frequency
                && this.Interval == other.Interval
                && this.DayOfWeek == other.DayOfWeek
                && this.DayOfWeekMask == other.DayOfWeekMask
                && this.MaxRecurrences == other.MaxRecurrences
                && this.RecursUntil == (long)other.RecursUntil
                && this.DayOrdinal == other.DayOrdinal
                && this.DayOfMonth == other.DayOfMonth
                && this.MonthOfYear == other.MonthOfYear
                && this.SpecialDaysIncluded == other.SpecialDaysIncluded
                && this.GetSpecialDaysRecurrence() == other.GetSpecialDaysRecurrence();
        }

        /// <summary>
        /// Determines whether the specified Recurrence is equal to this instance.
        /// </summary>
        /// <param name="p">The <see cref="Recurrence"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="Recurrence"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Recurrence p)
        {
            if ((Object)p == null)
            {
                return false;
            }

            // This is kept in step with the object overload and operator ==, field for field.
            return this.Frequency == p.Frequency
                && this.Interval == p.Interval
                && this.DayOfWeek == p.DayOfWeek
                && this.DayOfWeekMask == p.DayOfWeekMask
                && this.MaxRecurrences == p.MaxRecurrences
                && this.RecursUntil == (long)p.RecursUntil
                && this.DayOrdinal == p.DayOrdinal
                && this.DayOfMonth == p.DayOfMonth
                && this.MonthOfYear == p.MonthOfYear
                && this.SpecialDaysIncluded == p.SpecialDaysIncluded
                && this.GetSpecialDaysRecurrence() == p.GetSpecialDaysRecurrence();
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash uses the same fields as equality, so equal recurrences hash alike. Because
            // XOR is used, swapping equal-sized int fields can produce the same hash.
            return this.Frequency.GetHashCode()
                ^ this.Interval
                ^ this.DayOfWeek
                ^ this.DayOfWeekMask.GetHashCode()
                ^ this.MaxRecurrences
                ^ this.RecursUntil.GetHashCode()
                ^ this.DayOrdinal
                ^ this.DayOfMonth
                ^ this.MonthOfYear
                ^ this.SpecialDaysIncluded.GetHashCode()
                ^ (this.GetSpecialDaysRecurrence() ?? string.Empty).GetHashCode();
        }

        /// <summary>
        /// Compares two recurrences to determine if they are the same.
        /// </summary>
        /// <param name="a">First Recurrence.</param>
        /// <param name="b">Second Recurrence.</param>
        /// <returns>True if the recurrences are the same.</returns>
        public static bool operator ==(Recurrence a, Recurrence b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((Object)a == null) || ((Object)b == null))
            {
                return false;
            }

            // This compares the same fields as Equals. Two nulls, or the same instance, are equal.
            return a.Frequency == b.Frequency
                && a.Interval == b.Interval
                && a.DayOfWeek == b.DayOfWeek
                && a.DayOfWeekMask == b.DayOfWeekMask
                && a.MaxRecurrences == b.MaxRecurrences
                && a.RecursUntil == (long)b.RecursUntil
                && a.DayOrdinal == b.DayOrdinal
                && a.DayOfMonth == b.DayOfMonth
                && a.MonthOfYear == b.MonthOfYear
                && a.SpecialDaysIncluded == b.SpecialDaysIncluded
                && a.GetSpecialDaysRecurrence() == b.GetSpecialDaysRecurrence();
        }

        /// <summary>
        /// Compares two recurrences to determine if they are different.
        /// </summary>
        /// <param name="a">First Recurrence.</param>
        /// <param name="b">Second Recurrence.</param>
        /// <returns>True if the recurrences are different.</returns>
        public static bool operator !=(Recurrence a, Recurrence b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Gets the occurrence that are between the start and end dates.
        /// </summary>
        /// <param name="start">Lower Date Bound.</param>
        /// <param name="end">Upper Date Bound.</param>
        /// <param name="recursFrom">Date that the recurrence starts from.</param>
        /// <param name="duration">The duration of the event recurring.</param>
        /// <returns>Collection of occurrences in the specified period of time.</returns>
        public Collection<DateTime> GetOccurences(DateTime start, DateTime end, DateTime recursFrom, TimeSpan duration)
        {
            Collection<DateTime> result = new Collection<DateTime>();
            int index = 0;
            int count = 0;

            DateTime occurrence = this.GetNextOccurrence(recursFrom, index);

            // The loop stops at the first of three limits: an occurrence after end, one after
            // RecursUntil (unless it is -1), or MaxRecurrences reached (unless it is -1). A failed
            // calculation returns DateTime.MaxValue, which is never before end, so the loop also
            // ends there.
            while (occurrence <= end
                && (this.RecursUntil == -1 || occurrence <= (DateTime)this.RecursUntil)
                && (this.MaxRecurrences == -1 || count < this.MaxRecurrences))
            {
                if (this.IsIncluded(occurrence))
                {
                    // The count grows for every included occurrence, including those that end
                    // before start. A limit of 5 with three earlier occurrences therefore returns
                    // at most two inside the window. Excluded special days do not use up the
                    // limit.
                    count++;
                    // An occurrence that begins before start but whose duration reaches into the
                    // window is still returned. For example, a 2 hour event at 23:00 is kept for a
                    // window starting at 00:30 the next day.
                    if (occurrence.Add(duration) >= start)
                    {
                        result.Add(occurrence);
                    }
                }

                // Each index is worked out again from recursFrom, not from the previous
                // occurrence. A skipped or excluded date therefore never shifts the dates that
                // follow it.
                occurrence = this.GetNextOccurrence(recursFrom, ++index);
            }

            return result;
        }

        /// <summary>
        /// Gets the special days recurrence.
        /// </summary>
        /// <returns>The special day catergories.</returns>
        public string GetSpecialDaysRecurrence()
        {
            // The result is "everything" for All, comma separated category IDs in list order for
            // Selected (for example "3,7"), and an empty string for None. Selected with an empty
            // list yields null, because result is never assigned.
            if (this.SpecialDaysIncluded == RecurrenceSpecialDaysIncluded.All)
            {
                return "everything";
            }
            else if (this.SpecialDaysIncluded == RecurrenceSpecialDaysIncluded.Selected)
            {
                string result = null;
                foreach (SpecialDayCategory cat in this.IncludedSpecialDayCategories)
                {
                    if (result != null)
                    {
                        result += ",";
                    }

                    result += cat.Id.ToString();
                }

                return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// Determines if this is a valid recurrence.
        /// </summary>
        /// <param name="recursFrom">The time that this recurrence is definable from.</param>
        /// <returns>True if the recurrence is valid, false if not.</returns>
        public bool ValidRecurrence(DateTime recursFrom)
        {
            // None and SpecialDays are always valid. For every other frequency, the first
            // occurrence must be computable, that is, not DateTime.MaxValue.
            if (this.Frequency == RecurrenceFrequency.None || this.Frequency == RecurrenceFrequency.SpecialDays)
            {
                return true;
            }

            DateTime occurence = this.GetNextOccurrence(recursFrom, 0);

            if (occurence != DateTime.MaxValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the special days categories list. A <paramref name="specialDaysCategories"/> is a comma seperated list of special day category IDs.
        /// </summary>
        /// <param name="specialDaysCategories">The special days categories.</param>
        /// <returns>The special day catergories list.</returns>
        public List<SpecialDayCategory> GetCategoriesList(string specialDaysCategories)
        {
            List<SpecialDayCategory> selectedCategories = new List<SpecialDayCategory>();

            // This has a side effect: a null or empty list switches the recurrence to None instead
            // of throwing.
            if (string.IsNullOrEmpty(specialDaysCategories))
            {
                this.SpecialDaysIncluded = RecurrenceSpecialDaysIncluded.None;
            }
            else
            {
                foreach (string categoryId in specialDaysCategories.Split(','))
                {
                    string id = categoryId.Trim();

                    // An empty entry, for example the middle one in "1,,2" or a trailing comma, is
                    // rejected.
                    if (string.IsNullOrEmpty(id))
                    {
                        throw new ArgumentException("specialDaysCategories contains invalid category name");
                    }

                    int cId = 0;
                    try
                    {
                        // A non-numeric ID, or one outside the int range, is reported with the
                        // same "does not exist" message as an unknown ID.
                        cId = Convert.ToInt32(id);
                    }
                    catch (Exception)
                    {
                        throw new ArgumentException(string.Format("Category {0} does not exist", id));
                    }

                    SpecialDayCategory convertedId = null;

                    // Only categories not marked deleted can be selected. A repeated ID is added
                    // once for each time it appears.
                    foreach (SpecialDayCategory category in this.SpecialDayCategories.GetNonDeletedValues())
                    {
                        if (category.Id == cId)
                        {
                            convertedId = category;
                            break;
                        }
                    }

                    if (convertedId == null)
                    {
                        throw new ArgumentException(string.Format("Category {0} does not exist", id));
                    }

                    selectedCategories.Add(convertedId);
                }
            }

            return selectedCategories;
        }

        /// <summary>
        /// Gets the nth occurrence from the start date, based on the frequency of the recurrence rule.
        /// </summary>
        /// <param name="start">Lower DateTime bound.</param>
        /// <param name="index">Index of the occurrence requested.</param>
        /// <returns>The occurrence or DateTime.MaxValue if the date for the specified index is not possible (e.g. requesting the 5th month of the year will return DateTime.MaxValue).</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "General exception is expected when the range check is not performed.")]
        private DateTime GetNextOccurrence(DateTime start, int index)
        {
            try
            {
                // Secondly, Minutely and Hourly fall through to default, so they never produce an
                // occurrence.
                switch (this.Frequency)
                {
                    case RecurrenceFrequency.Daily:
                        return this.GetNextDailyOccurence(start, index);
                    case RecurrenceFrequency.Weekly:
                        return this.GetNextWeeklyOccurence(start, index);
                    case RecurrenceFrequency.Monthly:
                        return this.GetNextMonthlyOccurence(start, index);
                    case RecurrenceFrequency.Yearly:
                        return this.GetNextYearlyOccurence(start, index);
                    case RecurrenceFrequency.SpecialDays:
                        return this.GetNextSpecialDayOccurrence(start, index);
                    default:
                        return DateTime.MaxValue;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // DateTime constructors and AddDays, AddMonths and AddYears throw
                // ArgumentOutOfRangeException for impossible or out-of-range dates. Mapping that
                // to MaxValue lets callers treat it as "no occurrence". Other exception types are
                // not caught here.
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Gets the Nth occurrence for daily frequency.
        /// </summary>
        /// <param name="start">Starting date.</param>
        /// <param name="index">The index.</param>
        /// <returns>New start date for the recurrence.</returns>
        private DateTime GetNextDailyOccurence(DateTime start, int index)
        {
            // If everyday increment start time by n times interval where interval is length in days.
            if (this.DayOfWeekMask == RecurrenceDays.Everyday)
            {
                // Example: with interval 2, index 3 falls 6 days after start. Only the exact
                // Everyday or Weekdays masks are handled; any other mask gives no daily
                // occurrence.
                return start.AddDays(index * this.Interval);
            }
            else if (this.DayOfWeekMask == RecurrenceDays.Weekdays)
            {
                // Adjust date to skip weekends.
                DateTime result = start;
                // A start on a weekend is first moved to the following Monday, so index 0 is
                // always a weekday.
                if (result.DayOfWeek == System.DayOfWeek.Saturday)
                {
                    result = result.AddDays(2);
                }
                else if (result.DayOfWeek == System.DayOfWeek.Sunday)
                {
                    result = result.AddDays(1);
                }

                // Add the weeks on where index is not in range
                int weeks = index / (int)System.DayOfWeek.Friday;
                result = result.AddDays(weeks * 7);

                // Find the day of week
                int daysToAdd = index % (int)System.DayOfWeek.Friday;

                // If the remaining days pass Friday, the two weekend days are stepped over.
                // Example: from Thursday (4), index 3 gives 4 + 3 > 5, so 5 days are added and the
                // result lands on Tuesday.
                if ((int)result.DayOfWeek + daysToAdd > (int)System.DayOfWeek.Friday)
                {
                    daysToAdd += 2;
                }

                result = result.AddDays(daysToAdd);
                return result;
            }

            return DateTime.MaxValue;
        }

        /// <summary>
        /// Gets the Nth occurrence for weekly frequency.
        /// </summary>
        /// <param name="start">Starting date.</param>
        /// <param name="index">The index.</param>
        /// <returns>New start date for the recurrence.</returns>
        private DateTime GetNextWeeklyOccurence(DateTime start, int index)
        {
            // The key is the offset in days from start (0 to 6) to each selected weekday. The
            // SortedList orders the selected days chronologically from start, and distinct days
            // always have distinct keys.
            SortedList<int, System.DayOfWeek> days = new SortedList<int, System.DayOfWeek>();

            // Monday
            if ((this.DayOfWeekMask & RecurrenceDays.Monday) == RecurrenceDays.Monday)
            {
                days.Add(this.GetNumberOfDays(start.DayOfWeek, RecurrenceDays.Monday), System.DayOfWeek.Monday);
            }

            // Tuesday
            if ((this.DayOfWeekMask & RecurrenceDays.Tuesday) == RecurrenceDays.Tuesday)
            {
                days.Add(this.GetNumberOfDays(start.DayOfWeek, RecurrenceDays.Tuesday), System.DayOfWeek.Tuesday);
            }

            // Wednesday
            if ((this.DayOfWeekMask & RecurrenceDays.Wednesday) == RecurrenceDays.Wednesday)
            {
                days.Add(this.GetNumberOfDays(start.DayOfWeek, RecurrenceDays.Wednesday), System.DayOfWeek.Wednesday);
            }

            // Thursday
            if ((this.DayOfWeekMask & RecurrenceDays.Thursday) == RecurrenceDays.Thursday)
            {
                days.Add(this.GetNumberOfDays(start.DayOfWeek, RecurrenceDays.Thursday), System.DayOfWeek.Thursday);
            }

            // Friday
            if ((this.DayOfWeekMask & RecurrenceDays.Friday) == RecurrenceDays.Friday)
            {
                days.Add(this.GetNumberOfDays(start.DayOfWeek, RecurrenceDays.Friday), System.DayOfWeek.Friday);
            }

            // Saturday
            if ((this.DayOfWeekMask & RecurrenceDays.Saturday) == RecurrenceDays.Saturday)
            {
                days.Add(this.GetNumberOfDays(start.DayOfWeek, RecurrenceDays.Saturday), System.DayOfWeek.Saturday);
            }

            // Sunday
            if ((this.DayOfWeekMask & RecurrenceDays.Sunday) == RecurrenceDays.Sunday)
            {
                days.Add(this.GetNumberOfDays(start.DayOfWeek, RecurrenceDays.Sunday), System.DayOfWeek.Sunday);
            }

            int count = days.Count;
            // An empty mask has no days to place occurrences on, so no occurrence is possible.
            if (count == 0)
            {
                return DateTime.MaxValue;
            }

            // Example: mask Monday and Wednesday with a Tuesday start gives keys 1 (Wednesday) and
            // 6 (Monday). Index 3 uses key 6, plus one interval of 7 × Interval days.
            int weeksToAdd = index % count;
            int intervalsToAdd = index / count;

            DateTime result = start.AddDays(days.Keys[weeksToAdd]);
            result = result.AddDays(intervalsToAdd * 7 * this.Interval);
            return result;
        }

        /// <summary>
        /// Gets the number of days.
        /// </summary>
        /// <param name="from">From day.</param>
        /// <param name="to">To day.</param>
        /// <returns>Day difference.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complect switch statement")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Uses many portions of the RecurrenceDays and System.DayOfWeek libraries.")]
        private int GetNumberOfDays(System.DayOfWeek from, RecurrenceDays to)
        {
            System.DayOfWeek comparator;
            // Only single-day values map to a weekday. Combined masks such as Weekdays fall to
            // default and throw.
            switch (to)
            {
                case RecurrenceDays.Monday:
                    comparator = System.DayOfWeek.Monday;
                    break;
                case RecurrenceDays.Tuesday:
                    comparator = System.DayOfWeek.Tuesday;
                    break;
                case RecurrenceDays.Wednesday:
                    comparator = System.DayOfWeek.Wednesday;
                    break;
                case RecurrenceDays.Thursday:
                    comparator = System.DayOfWeek.Thursday;
                    break;
                case RecurrenceDays.Friday:
                    comparator = System.DayOfWeek.Friday;
                    break;
                case RecurrenceDays.Saturday:
                    comparator = System.DayOfWeek.Saturday;
                    break;
                case RecurrenceDays.Sunday:
                    comparator = System.DayOfWeek.Sunday;
                    break;
                default:
                    throw new ArgumentException("to");
            }

            // This gives the forward distance in days, from 0 to 6. Example: from Friday (5) to
            // Monday (1) is -4, which becomes 3.
            int daysToAdd = (int)comparator - (int)from;

            if (daysToAdd < 0)
            {
                daysToAdd += 7;
            }

            return daysToAdd;
        }

        /// <summary>
        /// Gets the Nth occurence for the monthly frequency.
        /// </summary>
        /// <param name="start">Starting date.</param>
        /// <param name="index">The index.</param>
        /// <returns>New start date for the recurrence.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complect date operatations")]
        private DateTime GetNextMonthlyOccurence(DateTime start, int index)
        {
            DateTime result = DateTime.MaxValue;

            // A positive DayOfMonth selects the fixed-day method. The ordinal method is used only
            // when DayOfMonth is 0 or negative.
            if (this.DayOfMonth > 0 && this.Interval > 0)
            {
                // Fixed day of month method.
                if (start.Day > this.DayOfMonth)
                {
                    start = start.AddMonths(this.Interval);
                }

                // Set to the start of the month
                start = new DateTime(start.Year, start.Month, 1, start.Hour, start.Minute, start.Second);

                for (int i = 0; i <= index; i++)
                {
                    if (i > 0)
                    {
                        start = start.AddMonths(this.Interval);
                    }

                    // Check that it's possible to set the day of the month to the specified day.
                    while (DateTime.DaysInMonth(start.Year, start.Month) < this.DayOfMonth)
                    {
                        start = start.AddMonths(this.Interval);
                    }
                }

                result = new DateTime(start.Year, start.Month, this.DayOfMonth, start.Hour, start.Minute, start.Second);
            }
            else if ((this.DayOrdinal > 0 && this.DayOrdinal <= 4) || this.DayOrdinal == -1)
            {
                // Week of month (incl. 'end of') method.
                if (this.DayOfWeekMask > 0 && this.Interval > 0)
                {
                    // The date moves forward to the first matching weekday on or after start. A
                    // mask with more than one day gives MaxValue, so this method needs a
                    // single-day mask.
                    result = this.ScrollToCorrectDay(start, this.DayOfWeekMask);

                    if (result != DateTime.MaxValue)
                    {
                        // The first matching weekday fell into the next month. The search restarts
                        // at day 1 of the month Interval months after start, with the same index.
                        if (result.Month != start.Month && this.Interval > 0)
                        {
                            // Reset the month
                            DateTime newMonth = result.AddMonths(this.Interval - 1);
                            newMonth = new DateTime(newMonth.Year, newMonth.Month, 1, newMonth.Hour, newMonth.Minute, newMonth.Second);
                            return this.GetNextMonthlyOccurence(newMonth, index);
                        }

                        // The week number counts from day 1 in blocks of 7, not by calendar weeks.
                        // Days 1 to 7 are week 1 and days 8 to 14 are week 2.
                        int actualMonthString = this.WeekOfMonth(result);

                        int targetWeek = this.DayOrdinal;

                        if (targetWeek == -1)
                        {
                            targetWeek = this.GetLastWeekNumber(result, this.DayOfWeekMask);
                        }

                        // The target week has already passed this month, so the search moves on
                        // Interval months.
                        if (targetWeek < actualMonthString)
                        {
                            DateTime newMonth = result.AddMonths(this.Interval);
                            newMonth = new DateTime(newMonth.Year, newMonth.Month, 1, newMonth.Hour, newMonth.Minute, newMonth.Second);
                            return this.GetNextMonthlyOccurence(newMonth, index);
                        }

                        // Later indexes jump Interval × index months from the first match and then
                        // solve for index 0 in that month. Each occurrence is therefore found on
                        // its own, not by counting forward.
                        if (index > 0)
                        {
                            // Reset the month
                            result = result.AddMonths(this.Interval * index);
                            DateTime newMonth = new DateTime(result.Year, result.Month, 1, result.Hour, result.Minute, result.Second);
                            return this.GetNextMonthlyOccurence(newMonth, 0);
                        }

                        // Example: second Monday from Friday 1 March 2024. The first Monday is 4
                        // March (week 1), so 7 days are added, giving 11 March.
                        result = result.AddDays((targetWeek - actualMonthString) * 7);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the Nth occurence for the yearly frequency.
        /// </summary>
        /// <param name="start">Starting date.</param>
        /// <param name="index">The index.</param>
        /// <returns>New start date for the recurrence.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complect date operatations")]
        private DateTime GetNextYearlyOccurence(DateTime start, int index)
        {
            DateTime result = DateTime.MaxValue;

            // A positive DayOfMonth together with MonthOfYear selects the fixed-date method. The
            // ordinal method is used otherwise.
            if (this.DayOfMonth > 0 && this.MonthOfYear > 0 && this.Interval > 0)
            {
                // Fixed day of month method.
                if (start.Month > this.MonthOfYear || (start.Month == this.MonthOfYear && start.Day > this.DayOfMonth))
                {
                    start = new DateTime(start.Year + this.Interval, 1, 1, start.Hour, start.Minute, start.Second);
                }

                if (start.Day > this.DayOfMonth)
                {
                    start = start.AddMonths(1);

                    // Set to the start of the month
                    start = new DateTime(start.Year, start.Month, 1, start.Hour, start.Minute, start.Second);
                }

                // A day that does not exist in MonthOfYear, such as 30 February, throws here and
                // becomes MaxValue in GetNextOccurrence.
                result = new DateTime(start.Year, this.MonthOfYear, this.DayOfMonth, start.Hour, start.Minute, start.Second);
                // Example: with Interval 2, index 3 falls 6 years after the first date. AddYears
                // turns 29 February into 28 February in non-leap years.
                result = result.AddYears(this.Interval * index);
            }
            else if ((this.DayOrdinal > 0 && this.DayOrdinal <= 4) || this.DayOrdinal == -1)
            {
                // Week of month (incl. 'end of') method.
                if (this.DayOfWeekMask > 0 && this.MonthOfYear > 0 && this.Interval > 0)
                {
                    result = this.ScrollToCorrectDay(start, this.DayOfWeekMask);

                    if (result != DateTime.MaxValue)
                    {
                        if (result.Month < this.MonthOfYear)
                        {
                            DateTime newYear = new DateTime(result.Year, this.MonthOfYear, 1, result.Hour, result.Minute, result.Second);
                            return this.GetNextYearlyOccurence(newYear, index);
                        }

                        // A matching weekday past the target month moves the search to day 1 of
                        // MonthOfYear, Interval years later.
                        if (result.Month > this.MonthOfYear)
                        {
                            DateTime newYear = result.AddYears(this.Interval);
                            newYear = new DateTime(newYear.Year, this.MonthOfYear, 1, newYear.Hour, newYear.Minute, newYear.Second);
                            return this.GetNextYearlyOccurence(newYear, index);
                        }

                        int targetWeekliteralString = this.WeekOfMonth(result);

                        int targetWeek = this.DayOrdinal;
                        if (targetWeek == -1)
                        {
                            targetWeek = this.GetLastWeekNumber(result, this.DayOfWeekMask);
                        }

                        if (targetWeek < targetWeekliteralString)
                        {
                            DateTime newYear = result.AddYears(this.Interval);
                            newYear = new DateTime(newYear.Year, this.MonthOfYear, 1, newYear.Hour, newYear.Minute, newYear.Second);
                            return this.GetNextYearlyOccurence(newYear, index);
                        }

                        // Later indexes jump Interval × index years and then solve for index 0, in
                        // the same way as the monthly case.
                        if (index > 0)
                        {
                            // Reset the year
                            result = result.AddYears(this.Interval * index);
                            DateTime newYear = new DateTime(result.Year, this.MonthOfYear, 1, result.Hour, result.Minute, result.Second);
                            return this.GetNextYearlyOccurence(newYear, 0);
                        }

                        result = result.AddDays((targetWeek - targetWeekliteralString) * 7);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the Nth occurrence for special day frequency.
        /// </summary>
        /// <param name="start">Starting date.</param>
        /// <param name="index">The index.</param>
        /// <returns>New start date for the recurrence.</returns>
        private DateTime GetNextSpecialDayOccurrence(DateTime start, int index)
        {
            int found = 0;
            // The time of day is removed for the lookup and put back from start in the result, so
            // every occurrence keeps start's time.
            DateTime trimmedStart = new DateTime(start.Year, start.Month, start.Day);

            IEnumerable<SpecialDayCategory> categoryList = null;

            if (this.SpecialDaysIncluded == RecurrenceSpecialDaysIncluded.All)
            {
                categoryList = this.SpecialDayCategories.GetNonDeletedValues();
            }
            else if (this.SpecialDaysIncluded == RecurrenceSpecialDaysIncluded.Selected)
            {
                categoryList = this.IncludedSpecialDayCategories;
            }

            // Dates are keyed and sorted, so index counts special days in date order from
            // trimmedStart.
            SortedList<DateTime, SpecialDay> dates = SpecialDayCategories.GetSpecialDays(categoryList, trimmedStart);

            foreach (DateTime date in dates.Keys)
            {
                // Only special days whose weekday is in DayOfWeekMask are counted. An empty mask
                // therefore never yields a date.
                if (this.IsDayMatch(date.DayOfWeek))
                {
                    if (found == index)
                    {
                        return new DateTime(date.Year, date.Month, date.Day, start.Hour, start.Minute, start.Second);
                    }

                    found++;
                }
            }

            return DateTime.MaxValue;
        }

        /// <summary>
        /// Is the day specified by dayOfWeek set for this recurrence.
        /// </summary>
        /// <param name="dayOfWeek">Day to check against the recurrences day mask.</param>
        /// <returns>True if the day mask for this recurrence includes the day specified by dayOfWeek.</returns>
        private bool IsDayMatch(System.DayOfWeek dayOfWeek)
        {
            if (dayOfWeek == System.DayOfWeek.Monday && (this.DayOfWeekMask & RecurrenceDays.Monday) == RecurrenceDays.Monday)
            {
                return true;
            }

            if (dayOfWeek == System.DayOfWeek.Tuesday && (this.DayOfWeekMask & RecurrenceDays.Tuesday) == RecurrenceDays.Tuesday)
            {
                return true;
            }

            if (dayOfWeek == System.DayOfWeek.Wednesday && (this.DayOfWeekMask & RecurrenceDays.Wednesday) == RecurrenceDays.Wednesday)
            {
                return true;
            }

            if (dayOfWeek == System.DayOfWeek.Thursday && (this.DayOfWeekMask & RecurrenceDays.Thursday) == RecurrenceDays.Thursday)
            {
                return true;
            }

            if (dayOfWeek == System.DayOfWeek.Friday && (this.DayOfWeekMask & RecurrenceDays.Friday) == RecurrenceDays.Friday)
            {
                return true;
            }

            if (dayOfWeek == System.DayOfWeek.Saturday && (this.DayOfWeekMask & RecurrenceDays.Saturday) == RecurrenceDays.Saturday)
            {
                return true;
            }

            if (dayOfWeek == System.DayOfWeek.Sunday && (this.DayOfWeekMask & RecurrenceDays.Sunday) == RecurrenceDays.Sunday)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrolls to correct day.
        /// </summary>
        /// <param name="start">Date to correct.</param>
        /// <param name="dayOfWeekMask">Day of week to correct to.</param>
        /// <returns>Corrected date.</returns>
        private DateTime ScrollToCorrectDay(DateTime start, RecurrenceDays dayOfWeekMask)
        {
            DateTime result = DateTime.MaxValue;
            int daysToAdd;

            try
            {
                // The mask field is used here rather than the parameter. Both callers pass the
                // same value.
                daysToAdd = this.GetNumberOfDays(start.DayOfWeek, this.DayOfWeekMask);
            }
            catch (ArgumentException)
            {
                return result;
            }

            result = start.AddDays(daysToAdd);

            return result;
        }

        /// <summary>
        /// Gets the week of month from a date.
        /// </summary>
        /// <param name="date">Date to check.</param>
        /// <returns>The week of the month that the <paramref name="date"/> represents. I.E. First week of the month.</returns>
        private int WeekOfMonth(DateTime date)
        {
            // Example: day 15 gives (14 / 7) + 1 = 3.
            return ((date.Day - 1) / 7) + 1;
        }

        /// <summary>
        /// Gets the number of the last week that <paramref name="date"/> occurs in, based on the <paramref name="dayOfWeek"/> specified.
        /// </summary>
        /// <param name="date">Date to check last week of.</param>
        /// <param name="dayOfWeek">Day of the week occurring in the weeks to check.</param>
        /// <returns>The last week that a <paramref name="dayOfWeek"/> falls into when the first day of the week is <paramref name="date"/>.</returns>
        private int GetLastWeekNumber(DateTime date, RecurrenceDays dayOfWeek)
        {
            // The date is first moved to the requested weekday, so the week count refers to that
            // weekday's dates.
            if (this.GetNumberOfDays(date.DayOfWeek, dayOfWeek) > 0)
            {
                date = this.ScrollToCorrectDay(date, dayOfWeek);
            }

            int numberOfWeeks = 4;
            // This checks whether the same weekday four weeks later is still in the month.
            // Example: Mondays in March 2024 (4, 11, 18, 25): Monday 4 March plus 28 days is 1
            // April, so the result is 4.
            if (date.AddDays((5 - this.WeekOfMonth(date)) * 7).Month == date.Month)
            {
                numberOfWeeks = 5;
            }

            return numberOfWeeks;
        }

        /// <summary>
        /// Determines if <paramref name="date"/> is included in this recurrence.
        /// </summary>
        /// <param name="date">Date to test.</param>
        /// <returns>true if <paramref name="date"/> is included in the recurrence, false if not.</returns>
        private bool IsIncluded(DateTime date)
        {
            // Dates produced by a SpecialDays frequency come from the special-day lists
            // themselves, so no further filtering is done.
            if (this.Frequency == RecurrenceFrequency.SpecialDays)
            {
                // A special day is automatically included in itself.
                return true;
            }
            else if (this.SpecialDaysIncluded != RecurrenceSpecialDaysIncluded.All)
            {
                // This occurence is included if it is not a special day, or if one of the included categories holds the date.
                bool specialDayDeleted = true;

                // A date that is not a special day in any non-deleted category is kept. A date
                // that is a special day is kept only if an included category also holds it. With
                // All, every date is kept.
                foreach (SpecialDayCategory category in this.SpecialDayCategories.GetNonDeletedValues())
                {
                    if (category.SpecialDays.IsSpecialDay(date))
                    {
                        specialDayDeleted = false;
                        foreach (SpecialDayCategory includedSpecialDayCategory in this.IncludedSpecialDayCategories)
                        {
                            if (includedSpecialDayCategory.SpecialDays.IsSpecialDay(date))
                            {
                                return true;
                            }
                        }
                    }
                }

                return specialDayDeleted;
            }

            return true;
        }

        /// <summary>
        /// Called when [special day category removed].
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="removed">if set to <c>true</c> [removed].</param>
        private void SpecialDayCategoryDeleted(SpecialDayCategory category, bool removed)
        {
            // Only the included list is checked. A deletion that does not affect this recurrence
            // changes nothing.
            if (this.IncludedSpecialDayCategories != null && this.IncludedSpecialDayCategories.Contains(category))
            {
                this.IncludedSpecialDayCategories.Remove(category);

                if (this.IncludedSpecialDayCategories.Count == 0)
                {
                    if (this.Frequency == RecurrenceFrequency.SpecialDays)
                    {
                        // A SpecialDays recurrence with no included categories has no dates left,
                        // so subscribers are told it is no longer usable.
                        if (this.SpecialDaysIncluded == RecurrenceSpecialDaysIncluded.Selected && this.invalidated != null)
                        {
                            // We're here because we've lost the last special day in the last
                            // category included in this recurrence. We should disconnect from
                            // the category (remove this event).
                            this.invalidated(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // For other frequencies, the loss of every selected category turns
                        // exclusion back to None.
                        this.SpecialDaysIncluded = RecurrenceSpecialDaysIncluded.None;
                    }
                }
            }
        }
    }
}
