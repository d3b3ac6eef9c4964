using System;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Definitions;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// A named group of special days with its own storage columns "name" and "id".
    /// </summary>
    public class SpecialDayCategory : FieldsManager, ISynchronisable<int>
    {
        private static UniqueSequenceNumberGenerator _specialDaysIdGenerator;
        private SpecialDays _specialDays;

        #region Define Fields

        //DB columns name 
        internal static readonly string IdFieldName = "id";
        internal static readonly string NameFieldName = "name";

        internal static readonly string[] FieldNames =
            {
                NameFieldName, IdFieldName
             };

        #endregion
        /// <summary>
        /// Generator shared by all categories for special day ids, created on first use with (0, 0)
        /// unless assigned beforehand.
        /// </summary>
        internal static UniqueSequenceNumberGenerator SpecialDaysIdGenerator
        {
            get
            {
                if (_specialDaysIdGenerator == null)
                {
                    _specialDaysIdGenerator = new UniqueSequenceNumberGenerator(0, 0);
                }
                return _specialDaysIdGenerator;
            }
            set
            {
                _specialDaysIdGenerator = value;
            }
        }

        private SpecialDayCategory(int id, string name, Timestamp modifiedTime, bool deleted)
        {
            this.Id = id;
            this.Name = name;
            this.ModifiedTime = modifiedTime;
            this.Deleted = deleted;

            _specialDays = new SpecialDays(SpecialDaysIdGenerator);
            AddFields();
        }

        /// <summary>
        /// Copies the category and every special day in it, with each copied day attached to the
        /// new category. The copy shares the source's special-day id generator.
        /// </summary>
        private SpecialDayCategory(SpecialDayCategory specialDayCategory)
        {
            this.Id = specialDayCategory.Id;
            this.Name = specialDayCategory.Name;
            this.ModifiedTime = specialDayCategory.ModifiedTime;
            this.Deleted = specialDayCategory.Deleted;

            _specialDays = new SpecialDays(specialDayCategory.SpecialDays.IdGenerator);
            foreach (SpecialDay specialDay in specialDayCategory.SpecialDays)
            {
                SpecialDay newSpecialDay = new SpecialDay(specialDay, this);
                _specialDays.Add(newSpecialDay);
            }
            AddFields();
        }

        /// <summary>
        /// Gets the special day category id
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets the special day category name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the modified date
        /// </summary>
        public Timestamp ModifiedTime { get; private set; }

        /// <summary>
        /// Gets the special day category deleted status
        /// </summary>
        public bool Deleted { get; private set; }

        /// <summary>
        /// Gets the special days related to this category
        /// </summary>
        public SpecialDays SpecialDays
        {
            get
            {
                return _specialDays;
            }
        }

        /// <summary>
        /// Modify the category name
        /// </summary>
        /// <param name="name"> Category name</param>
        public void Modify(string name)
        {
            Modify(name, this.Id, DateTime.Now.ToFileTimeUtc(), this.Deleted);
            UpdateFields();
        }

        /// <summary>
        /// Modify the special day data
        /// </summary>
        /// <param name="name">Category name</param>
        /// <param name="id">Category id</param>
        /// <param name="modifiedTime">Modified time</param>
        /// <param name="deleted">Deleted</param>
        public void Modify(string name, int id, Timestamp modifiedTime, bool deleted)
        {
            this.Id = id;
            this.Name = name;
            this.ModifiedTime = modifiedTime;
            this.Deleted = deleted;
            UpdateFields();
        }

        /// <summary>
        /// Modify the category deleted value
        /// </summary>
        /// <param name="deleted">Special Day Category deleted value</param>
        public void ModifyDeleted(bool deleted)
        {
            // DateTime.Now is passed where a Timestamp is expected, so this depends on a
            // conversion from DateTime.
            Modify(this.Name, this.Id, DateTime.Now, deleted);
        }


        /// <summary>
        /// Delete a special day from this special day category
        /// </summary>
        /// <param name="specialDay">Special day to remove</param>
        public Definitions.Error DeleteSpecialDay(SpecialDay specialDay)
        {
            return _specialDays.Delete(specialDay);
        }


        /// <summary>
        /// Create a SpecialDayCategory
        /// </summary>
        /// <param name="id">The category id</param>
        /// <param name="name">The category name</param>
        /// <param name="modifiedDate">The category modified date</param>
        /// <param name="deleted">The category's delete status</param>
        /// <returns>Return a new SpecialDayCategoryObject or null if an error occurred</returns>
        public static SpecialDayCategory Create(int id, string name, Timestamp modifiedDate, bool deleted)
        {
            return new SpecialDayCategory(id, name, modifiedDate, deleted);
        }

        /// <summary>
        /// Create a SpecialDayCategory
        /// </summary>
        /// <param name="specialDayCategory">The category to copy</param>
        /// <returns>Return a new SpecialDayCategoryObject or null if an error occurred</returns>
        public static SpecialDayCategory Create(SpecialDayCategory specialDayCategory)
        {
            return new SpecialDayCategory(specialDayCategory);
        }

        private void AddFields()
        {
            AddFieldData(NameFieldName, this.Name);
            AddFieldData(IdFieldName, this.Id);
        }

        private void UpdateFields()
        {
            UpdateFieldData(NameFieldName, this.Name);
            UpdateFieldData(IdFieldName, this.Id);
        }

        #region ISynchronisable<int> Members

        public int GetKey()
        {
            return this.Id;
        }

        public void SetKey(int value)
        {
            throw new NotSupportedException();
        }

        public Timestamp GetModifiedTime()
        {
            return this.ModifiedTime;
        }

        public void SetModifiedTime(Timestamp value)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
