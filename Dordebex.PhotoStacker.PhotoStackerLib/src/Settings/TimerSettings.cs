/*
 * Holds a repeat interval as hours plus minutes and turns it into milliseconds; by default 0 hours
 * and 30 minutes, or 1,800,000 ms.
 */
using System;

namespace Dordebex.PhotoStacker.PhotoStackerLib.Settings
{
    public class TimerSettings : SettingsBase
    {
        public enum SettingsUseType
        {
            MostRecent,
            Random
        }

        private int m_Hours;
        private int m_Minutes = 30;
        private SettingsUseType m_SettingsUse;

        public int Hours
        {
            get { return m_Hours; }
            set { m_Hours = value; }
        }

        /// <summary>
        /// Values below 1 become 1 and values above 60 become 60; Hours has no such check.
        /// </summary>
        public int Minutes
        {
            get { return m_Minutes; }
            set
            {
                if (value < 1)
                {
                    value = 1;
                }

                if (value > 60)
                {
                    value = 60;
                }

                m_Minutes = value;
            }
        }

        public SettingsUseType SettingsUse
        {
            get { return m_SettingsUse; }
            set { m_SettingsUse = value; }
        }

        /// <summary>
        /// Example: Hours 2 and Minutes 15 give 7,200,000 + 900,000 = 8,100,000. Hours of 597 or
        /// more overflow int on their own, since 597 × 3,600,000 exceeds 2,147,483,647.
        /// </summary>
        public int GetMilliseconds()
        {
            int hourMilliseconds = m_Hours * 3600000;
            int minuteMilliseconds = m_Minutes * 60000;
            return (hourMilliseconds + minuteMilliseconds);
        }
    }
}
