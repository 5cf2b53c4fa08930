/*
 * Shifts a notification time into an allowed hour window, comparing only the Hour fields, so the
 * bounds' dates and minutes never matter and the original minutes are kept.
 */
using System;
                            							
public class NotificationUtility {
    public NotificationUtility() {
    }
    public static DateTime get_ideal_notification_fire_time(System.DateTime ideal_fire_time, System.DateTime minimum_fire_time, System.DateTime maximum_fire_time) {
        if (ideal_fire_time.Hour < minimum_fire_time.Hour) {
            return ideal_fire_time.AddHours((double)(minimum_fire_time.Hour - ideal_fire_time.Hour));
        }
        if (ideal_fire_time.Hour > maximum_fire_time.Hour) {
            // A time past the window moves to the minimum hour of the next day.
            return ideal_fire_time.AddHours((double)(TimeHelper.HOURS_IN_A_DAY - ideal_fire_time.Hour + minimum_fire_time.Hour));
        }
        return ideal_fire_time;
    }
}
