using System;
using Library;

namespace StretchCalc
{
#region class StretchCalc

    public partial class StretchCalc : BaseCalc
    {
#region class Constants

        protected class Constants
        {
            // Oldest age of every ledger and schedule: the life tables and the deposit and
            // withdrawal schedules (MD, MW) all stop at 115.
            public const int MaxAge = 115;
        }
#endregion

#region class MyPerson

        protected abstract partial class MyPerson
        {
            /// <summary>
            /// Reads the person from the input packet, each key under the person's Prefix: Name,
            /// Sex, DOB and Age. DOP is December 31 of the illustration year. With a DOB, Age is
            /// the age last birthday on the illustration date; without one, the Age typed in is
            /// that age and the DOB is the date that gives it on the illustration date (as the form
            /// does). AgeCalc is the age on DOP, the age every table and ledger runs on.
            /// </summary>
            public virtual void PacketIn(Packet p, DateTime IllDate)
            {
                DOP = new DateTime(IllDate.Year, 12, 31);
                Name = p.GetString(Prefix + "Name");
                Sex = p.GetInt32(Prefix + "Sex");

                if (p.TestValue(Prefix + "DOB"))
                {
                    DOB = p.GetDateTime(Prefix + "DOB").Date;
                    Age = CalculateAge(DOB, IllDate.Date);
                }
                else
                {
                    Age = Math.Max(0, Math.Min(Constants.MaxAge, p.GetInt32(Prefix + "Age")));
                    DOB = IllDate.Date.AddYears(-Age);
                }
                if (Age > Constants.MaxAge)
                {
                    throw new Exception("The age on the date of birth given must be " + Constants.MaxAge.ToString() + " or less");
                }

                AgeCalc = CalculateAge(DOB, DOP);
            }
        }
#endregion

#region enums

        // Filing status codes as Form 1040 numbers them; Tax1040Calc reads the same codes.
        protected enum MyFiling : int
        {
            Single = 1
        }

        protected enum MyYesNo : int
        {
            No = 0,
            Yes = 1
        }
#endregion
    }
#endregion

}
