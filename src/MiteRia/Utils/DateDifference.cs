using System;
using System.Linq;

namespace MiteRia.Utils
{
    /// <summary>
    /// recibe un rango de fechas para obtener la diferencia entre ellas y poder formatearlo
    /// </summary>
    class DateDifference
    {
        DateTime fromDate;
        DateTime toDate;
        int year;
        int month;
        int day;
        int[] monthDay = { 31, 31, -1, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

        /// <summary>
        /// The end date is moved one day forward so the range counts both ends: 1 to 31 January
        /// gives one month and zero days, not thirty days.
        /// </summary>
        public DateDifference(DateTime from, DateTime to)
        {
            this.fromDate = from;
            this.toDate = to.AddDays(1);

            //if difference month is negative it will depend on the day difference
            int m = 0;
            if (this.fromDate.Day > this.toDate.Day)
            {
                // The index is toDate.Month - 1, so each entry holds the length of the month
                // before toDate. Index 0 is December, which is why the table has 13 entries and
                // starts with 31.
                m = this.monthDay[this.toDate.Month - 1];
            }

            //this is to check february and leap years
            if (m == -1)
            {
                if (DateTime.IsLeapYear(this.toDate.Year))
                {
                    m = 29;
                }
                else
                {
                    m = 28;
                }
            }

            //after the checking for february ( m==-1), now we find the day difference
            if (m != 0)
            {
                // This borrows the previous month's length. From 15 Jan 2024 to 10 Mar 2024,
                // toDate is 11 Mar, m = 29, so day = 11 + 29 - 15 = 25.
                this.day = Math.Max(0, (this.toDate.Day + m) - this.fromDate.Day);
                m = 1;  //when day difference is negative, we take away 1 from month difference
            }
            else
            {
                this.day = this.toDate.Day - this.fromDate.Day;
            }

            //find month difference
            if ((this.fromDate.Month + m) > this.toDate.Month)
            {
                this.month = (this.toDate.Month + 12) - (this.fromDate.Month + m);
                m = 1;  //when month difference is negative, we take away 1 from year difference
            }
            else
            {
                this.month = (this.toDate.Month) - (this.fromDate.Month + m);
                m = 0;
            }

            //find the year difference
            this.year = (this.toDate.Year) - (this.fromDate.Year + m);
        }

        /// <summary>
        /// Override ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Years and months appear only when positive, but days are always written, so an empty
            // span still gives "P0D".
            return string.Format("P{0}{1}{2}D", (this.Years > 0 ? this.Years.ToString() + "Y" : ""),
                                                        (this.Months > 0 ? this.Months.ToString() + "M" : ""),
                                                        (this.Days).ToString());
        }

        public int Years { get { return this.year; } }
        public int Months { get { return this.month; } }
        public int Days { get { return this.day; } }
    }
}
