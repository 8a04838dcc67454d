/*
 * Records a puzzle result as separate public time fields, a mistake count and a star count, in a
 * form XmlSerializer can write, and keeps the best time through updateTime.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Xml.Serialization;

namespace Picbox
{
    public class ResultsData
    {
        public int time_hours, time_Min, time_Sec, time_ms;

        public int mistakes;
        public int stars;

        public ResultsData(TimeSpan time, int mistakesIn, int starsIn)
        {
            time_hours = time.Hours;
            time_Min = time.Minutes;
            time_Sec = time.Seconds;
            time_ms = time.Milliseconds;
            mistakes = mistakesIn;
            stars=starsIn;
        }

        /// <summary>
        /// Parameterless constructor that XmlSerializer needs to recreate instances.
        /// </summary>
        public ResultsData()
        {
        }

        public TimeSpan getTime()
        {
            return new TimeSpan(0, time_hours, time_Min, time_Sec, time_ms);
        }

        /// <summary>
        /// Replaces the stored time only when the new one is strictly shorter and returns true for
        /// a new best; mistakes and stars stay unchanged. Hours runs from 0 to 23, so whole days in
        /// a time are not stored.
        /// </summary>
        public bool updateTime(TimeSpan time)
        {
            TimeSpan current = getTime();
            if (time < current)
            {
                time_hours = time.Hours;
                time_Min = time.Minutes;
                time_Sec = time.Seconds;
                time_ms = time.Milliseconds;
                return true;
            }
            return false;
        }



    }
}
