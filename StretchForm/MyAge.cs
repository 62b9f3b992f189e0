using System;

namespace Library
{
	/// <summary>
	/// The client's age as the form keeps it: from a date of birth or from an age typed in. The
	/// age stays within 0 to 115, the span of the deposit and withdrawal schedules (MD, MW).
	/// </summary>
	public class MyAge
	{
		/// <summary>Oldest age the schedules run to.</summary>
		private const int AgeMax = 115;

		/// <summary>Date of birth: given, or the one an age typed in stands for.</summary>
		public DateTime DOB;
		/// <summary>Age at the last birthday.</summary>
		public int AgeLast;
		/// <summary>Age at the nearest birthday, past or coming.</summary>
		public int AgeNearest;

		public MyAge()
		{
			DOB        = DateTime.Today;
			AgeLast    = 0;
			AgeNearest = 0;
		}

		/// <summary>
		/// Takes a date of birth. A date after today counts as today, one before 1900 as
		/// 1900-01-01 (the range of the form's date pickers). Returns true when the age
		/// shown must be set again: the age moved, or the date lay outside the age range.
		/// </summary>
		/// <param name="dob">Date of birth.</param>
		/// <returns>True when AgeLast is to be shown anew.</returns>
		public bool Changed(DateTime dob)
		{
			DateTime today = DateTime.Today;
			int      old_age = AgeLast;

			DOB = dob.Date;
			if (DOB > today) DOB = today;
			if (DOB < new DateTime(1900, 1, 1)) DOB = new DateTime(1900, 1, 1);

			// Age last birthday: the year difference, less one while this year's birthday is
			// still to come. For example born 1960-06-15 gives 63 on 2024-06-14 and 64 a day later.
			int my_last = today.Year - DOB.Year;
			if (DOB.AddYears(my_last) > today) my_last--;

			// Age nearest birthday: one more once half a year has passed since the last birthday.
			int my_near = my_last;
			if (DOB.AddYears(my_last).AddMonths(6) <= today) my_near++;

			AgeLast    = Math.Min(AgeMax, my_last);
			AgeNearest = Math.Min(AgeMax, my_near);

			return (AgeLast != old_age) || (my_last != AgeLast);
		}

		/// <summary>
		/// Takes an age typed in; the date of birth becomes the one that gives that age today.
		/// Returns true when the age shown must be set again: the age moved, or the value lay
		/// outside 0 to 115 and was brought inside.
		/// </summary>
		/// <param name="age">Age at the last birthday.</param>
		/// <returns>True when AgeLast is to be shown anew.</returns>
		public bool Changed(int age)
		{
			int old_age = AgeLast;

			AgeLast    = Math.Max(0, Math.Min(AgeMax, age));
			AgeNearest = AgeLast;
			DOB        = DateTime.Today.AddYears(-AgeLast);

			return (AgeLast != old_age) || (age != AgeLast);
		}
	}
}
