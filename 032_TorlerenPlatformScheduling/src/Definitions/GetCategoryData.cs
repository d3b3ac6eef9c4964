/*
 * Request to read special-day categories, optionally ignoring deleted ones, with the results
 * placed in the settable Categories list of field sets.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Torleren.Platform.Scheduling.Interfaces;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class GetCategoryData : ActionData
	{
		public GetCategoryData(bool ignoreDeleted) : base(ActionData.ActionType.GetCategory)
		{
			IgnoreDeleted = ignoreDeleted;
		}

		public bool IgnoreDeleted
		{
			get;
			private set;
		}

		public List<IFields> Categories
		{
			get;
			set;
		}

		/// <summary>
		/// Categories must be set before this runs, since both Count and the loop read it; each
		/// entry prints as (Name:x, ID:y) using the SpecialDayCategory field names, with a comma
		/// before every entry but the first, so two categories give "Categories:(Name:a, ID:1),
		/// (Name:b, ID:2)".
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder(base.ToString());

			builder.Append(", IgnoreDeleted:");
			builder.Append(IgnoreDeleted.ToString());

			builder.Append(", Count:");
			builder.Append(Categories.Count);

			bool first = true;
			builder.Append(", Categories:");
			foreach (IFields field in this.Categories)
			{
				if (first)
				{
					first = false;
					builder.Append("(Name:");
					builder.Append(field.GetfieldData(SpecialDayCategory.NameFieldName));
					builder.Append(", ID:");
					builder.Append(field.GetfieldData(SpecialDayCategory.IdFieldName));
					builder.Append(")");
				}
				else
				{
					builder.Append(", (Name:");
					builder.Append(field.GetfieldData(SpecialDayCategory.NameFieldName));
					builder.Append(", ID:");
					builder.Append(field.GetfieldData(SpecialDayCategory.IdFieldName));
					builder.Append(")");
				}
			}

			return builder.ToString();
		}
	}
}
