/*
 * Keeps special day categories in a soft-delete dictionary keyed by category id. The
 * DeleteCachedDictionary base class calls the overrides here to read and set a category's deleted
 * flag and to report a deletion, which is raised as SpecialDayCategoryDeleted. Adding by name
 * reuses any existing category with that name: a deleted one is revived, and a new category is
 * created only when the name is unknown. The lookup methods scan the stored categories in a simple
 * loop, and GetSpecialDays returns special days taken from copied categories.
 */
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Definitions;
using System;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
    public class SpecialDayCategories : DeleteCachedDictionary<int, SpecialDayCategory>
    {
        public event SpecialDayCategoryDeletedEventHandler SpecialDayCategoryDeleted;

        public SpecialDayCategories(UniqueSequenceNumberGenerator idGenerator)
            : base(idGenerator)
        {

        }

        
        /// <summary>
        /// Timestamps a new category with the current time converted to UTC file time and takes its
        /// id from the generator. A name that already exists does not get a new category, as the
        /// private Add shows.
        /// </summary>
        public Error Add(string categoryName, out SpecialDayCategory newCategory)
        {
            Timestamp currentDate = DateTime.Now.ToFileTimeUtc();
            return Add(IdGenerator.GetNextSequentialNumber(), categoryName, currentDate, false, out newCategory);
        }


        /// <summary>
        /// Overload for loading categories whose id, time and deleted flag are already known. The
        /// resulting category is discarded.
        /// </summary>
        public Error Add(int id, string categoryName, Timestamp modifiedTime, bool deleted)
        {
            SpecialDayCategory resultSpecialDayCategory = null;
            return Add(id, categoryName, modifiedTime, deleted, out resultSpecialDayCategory);
        }


        /// <summary>
        /// Checks names with ordinal, case-sensitive equality and returns the first match. Deleted
        /// categories are included, and the result is null when there is no match.
        /// </summary>
        public SpecialDayCategory GetByName(string name)
        {
            foreach (SpecialDayCategory specialDayCategory in _coreDictionary.Values)
            {
                if (specialDayCategory.Name == name)
                    return specialDayCategory;
            }
            return null;
        }


        /// <summary>
        /// Searches the special days of every category, including deleted ones. It returns the
        /// first day with a matching id, or null.
        /// </summary>
        public SpecialDay GetSpecialDay(int id)
        {
            foreach (SpecialDayCategory specialDayCategory in _coreDictionary.Values)
            {
                foreach (SpecialDay specialDay in specialDayCategory.SpecialDays)
                {
                    if (specialDay.Id == id)
                    {
                        return specialDay;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Each category is copied with SpecialDayCategory.Create before its days are collected.
        /// With ignoreDeleted, both deleted categories and deleted days inside the remaining
        /// categories are skipped.
        /// </summary>
        public List<SpecialDay> GetSpecialDays(bool ignoreDeleted)
        {
            List<SpecialDayCategory> categories = new List<SpecialDayCategory>();

            if (ignoreDeleted)
            {
                foreach (SpecialDayCategory specialDayCategory in GetNonDeletedValues())
                {
                    SpecialDayCategory newCategory = SpecialDayCategory.Create(specialDayCategory);

                    categories.Add(newCategory);
                }
            }
            else
            {
                foreach (SpecialDayCategory specialDayCategory in this)
                {
                    SpecialDayCategory newCategory = SpecialDayCategory.Create(specialDayCategory);

                    categories.Add(newCategory);
                }
            }

            List<SpecialDay> specialDays = new List<SpecialDay>();
            foreach (SpecialDayCategory category in categories)
            {
                if (ignoreDeleted)
                {
                    specialDays.AddRange(category.SpecialDays.GetNonDeletedValues());
                }
                else
                {
                    specialDays.AddRange(category.SpecialDays);
                }
            }

            return specialDays;
        }

        /// <summary>
        /// Collects special days that start on or after start and are not deleted, sorted by start.
        /// The categories' own deleted flags are not checked here. When two days share a start, the
        /// first one met keeps the slot. For example, if categories A and then B both have a day on
        /// the same date, A's day is kept and the ContainsKey check stops SortedList.Add from
        /// throwing on the duplicate.
        /// </summary>
        public static SortedList<DateTime, SpecialDay> GetSpecialDays(IEnumerable<SpecialDayCategory>  categories, DateTime start)
        {
            SortedList<DateTime, SpecialDay> specialDaysSortedList = new SortedList<DateTime, SpecialDay>();
            if (categories != null)
            {
                foreach (SpecialDayCategory category in categories)
                {
                    foreach (SpecialDay specialDay in category.SpecialDays)
                    {
                        if (specialDay.Start >= start
                            && !specialDaysSortedList.ContainsKey(specialDay.Start)
                            && !specialDay.Deleted)
                        {
                            specialDaysSortedList.Add(specialDay.Start, specialDay);
                        }
                    }
                }
            }

            return specialDaysSortedList;
        }
        #region DeleteCachedDictionary implementation

        protected override bool GetDeleted(SpecialDayCategory value)
        {
            return value.Deleted;
        }


        protected override void SetDeleted(SpecialDayCategory value, bool deleted)
        {
            value.ModifyDeleted(deleted);
        }

        /// <summary>
        /// Every category yields a key, and that key is its Id.
        /// </summary>
        protected override bool GetKeyFromValue(SpecialDayCategory value, ref int resultKey)
        {
            resultKey = value.Id;
            return true;
        }

        /// <summary>
        /// The handler is raised only when someone has subscribed. It receives the deleted category
        /// and false.
        /// </summary>
        protected override void OnValueDeleted(int key, SpecialDayCategory value)
        {
            if (SpecialDayCategoryDeleted != null)
            {
                SpecialDayCategoryDeleted(value, false);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Looks the category up by name first, so names stay unique. An existing deleted category
        /// is revived with its original id and the new modified time, and the id argument is
        /// ignored. An existing active category is returned unchanged. The result is always
        /// NoError.
        /// </summary>
        private Error Add (int id, string categoryName, Timestamp modifiedTime, bool deleted, out SpecialDayCategory category)
        {
            category = GetByName(categoryName);
            if (category == null)
            {
                category = SpecialDayCategory.Create(id, categoryName, modifiedTime, deleted);
                Add(category);
                // Registers the new id with the generator only after the category has been stored.
                IdGenerator.UpdateSequentialNumber(id);
            }
            else
            {
                if (category.Deleted)
                {
                    category.Modify(categoryName, category.Id, modifiedTime, false);
                }
            }

            return Torleren.Platform.Scheduling.Definitions.Error.NoError;
        }
        #endregion
    }
}
