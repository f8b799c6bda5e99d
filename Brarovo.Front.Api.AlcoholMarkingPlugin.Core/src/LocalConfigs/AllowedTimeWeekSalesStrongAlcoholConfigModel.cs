/*
 * Holds the weekly schedule of allowed strong-alcohol sales as an XML-serializable list of per-day
 * entries. A caller either passes its own list to the constructor or calls CreateDefaultObject.
 * CreateDefaultObject fills all seven days with the same 11:00 to 22:00 window, with both times
 * stored as strings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs
{
    [Serializable]
    public class AllowedTimeWeekSalesStrongAlcoholConfigModel
    {
        /// <summary>
        /// Custom TimeSpan format in which hh gives zero-padded hours and the escaped colon is a
        /// literal, so 11 hours becomes "11:00"; an unescaped colon makes TimeSpan formatting
        /// throw.
        /// </summary>
        private const string TimeFormatString = @"hh\:mm";

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object while reading;
        /// the list stays null until it is set from the XML.
        /// </summary>
        public AllowedTimeWeekSalesStrongAlcoholConfigModel()
        {
        }

        public AllowedTimeWeekSalesStrongAlcoholConfigModel(List<DayOfWeekAndStartEndTimeConfigModel> dayOfWeekAndStartEndTimeConfigModels)
        {
            AllowedTimeWeekSalesStrongAlcohol = dayOfWeekAndStartEndTimeConfigModels;
        }

        /// <summary>
        /// With XmlElement on the list, each item is written as a repeated element directly under
        /// the root instead of inside a wrapping array element.
        /// </summary>
        [XmlElement]
        public List<DayOfWeekAndStartEndTimeConfigModel> AllowedTimeWeekSalesStrongAlcohol { get; set; }

        public static AllowedTimeWeekSalesStrongAlcoholConfigModel CreateDefaultObject()
        {
            // A new list and new entries are built on each call, so changing one returned object
            // never alters a later default.
            return new AllowedTimeWeekSalesStrongAlcoholConfigModel(new List<DayOfWeekAndStartEndTimeConfigModel>
            {
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Monday, DefaultStartTime.ToString(TimeFormatString), DefaultEndTime.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Tuesday, DefaultStartTime.ToString(TimeFormatString), DefaultEndTime.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Wednesday, DefaultStartTime.ToString(TimeFormatString), DefaultEndTime.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Thursday, DefaultStartTime.ToString(TimeFormatString), DefaultEndTime.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Friday, DefaultStartTime.ToString(TimeFormatString), DefaultEndTime.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Saturday, DefaultStartTime.ToString(TimeFormatString), DefaultEndTime.ToString(TimeFormatString)),
                new DayOfWeekAndStartEndTimeConfigModel(DayOfWeek.Sunday, DefaultStartTime.ToString(TimeFormatString), DefaultEndTime.ToString(TimeFormatString))
            });
        }

        /// <summary>
        /// These are declared below CreateDefaultObject, but static readonly fields are initialized
        /// before any static member uses them, so the method always sees 11:00 and 22:00.
        /// </summary>
        private static readonly TimeSpan DefaultStartTime = new TimeSpan(11, 0, 0);
        private static readonly TimeSpan DefaultEndTime = new TimeSpan(22, 0, 0);
    }
}
