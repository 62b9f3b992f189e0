using System;

namespace Library
{
	#region class PersonAge
	public class PersonAge
	{
		/// <summary>
		/// The age at the last birthday on or before d_today; 0 before the birth.
		/// </summary>
		public static int CalcAgeLast(DateTime d_birth, DateTime d_today)
		{
			int i_age = d_today.Year - d_birth.Year;
			if (d_today.Month < d_birth.Month || (d_today.Month == d_birth.Month && d_today.Day < d_birth.Day))
			{
				i_age--;
			}
			return Math.Max(0, i_age);
		}
	}
	#endregion
}
