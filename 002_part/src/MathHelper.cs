/*
 * Static numeric helpers for range tests, vector and NaN checks, percentages, time conversion and
 * flooring, ordinal suffixes, rectangle and circle hit tests, angle wrapping and single bits of a
 * uint.
 */
using UnityEngine;
using System;


public class MathHelper : MonoBehaviour
{
    /*=================================================================================================
    CONSTANTS
    =================================================================================================*/
    const float SECONDS_PER_MINUTE = 60f;
    const float SECONDS_PER_HOUR = 60f * SECONDS_PER_MINUTE;

    public static readonly Vector3 VECTOR3_ZERO = Vector3.zero;
    public static readonly Vector3 VECTOR3_ONE = Vector3.one;

    /*=================================================================================================
    STATIC METHODS
    =================================================================================================*/
    public static bool within( int index, int min_var, int max_var )
    {
        // Half-open range: min is included and max excluded, so within(5, 0, 5) is false.
        return ( index >= min_var && index < max_var );
    }
	
    public static bool within( float index, float min_var, float max_var )
    {
        return ( index >= min_var && index < max_var );
    }
	
    public static bool within_inclusive( int index, int min_var, int max_var )
    {
        return ( index >= min_var && index <= max_var );
    }
	
    public static Vector3 comp_mult( Vector3 left, Vector3 right )
    {
        return new Vector3( left.x * right.x, left.y * right.y, left.z * right.z );
    }
	
    /// <summary>
    /// A zero or negative max yields 0 instead of dividing; the result is not clamped, so 150 of
    /// 100 gives 1.5.
    /// </summary>
    public static float compute_percent( float current_value, float current_max )
    {
        if ( current_max > 0 )
        {
           return ( current_value / current_max );
        }
        else
        {
           return 0f;
        }
    }

    /// <summary>
    /// The latest moment at or before the given time whose time of day is hour:minute:second; with
    /// 11:00:00, 10:59 gives 11:00 of the day before.
    /// </summary>
    public static DateTime floor_to_time( DateTime time, int hour, int minute, int second )
    {
        DateTime floored = time.Date.Add( new TimeSpan( hour, minute, second ) );
        return ( floored > time ) ? floored.AddDays( -1 ) : floored;
    }

    public static float hours_to_seconds( float hours )
    {
        return hours * SECONDS_PER_HOUR;
    }

    public static float minutes_to_seconds( float minutes )
    {
        return minutes * SECONDS_PER_MINUTE;
    }

    /// <summary>
    /// Values up to 20 use the whole number, so 11 to 13 get "th"; above 20 only the last digit
    /// counts, so 22 gives "22nd".
    /// </summary>
    public static string make_ordinal(int val)
    {
        // Get the ordinal number
        int ones = val;
        if (val > 20) ones = val % 10;

        switch (ones)
        {
            case 1: return val + "st";
            case 2: return val + "nd";
            case 3: return val + "rd";
            default: return val + "th";
        }
    }

    /// <summary>
    /// Treats x and y as each rect's corner and tests overlap on both axes, with touching edges not
    /// counting. With A at 0,0 and B at 1,1, both 2 by 2, the x test is |-1 + 1 - 1| = 1 &lt; 2, so
    /// they overlap.
    /// </summary>
    public static bool aabb_intersection(Rect A, Rect B)
    {
        float sep_pos_x = A.x - B.x;
        float sep_pos_y = A.y - B.y;

        float[] a_half = { A.width * 0.5f, A.height * 0.5f };
        float[] b_half = { B.width * 0.5f, B.height * 0.5f };

        return (Math.Abs(sep_pos_x + a_half[0] - b_half[0]) < a_half[0] + b_half[0]) &&
                (Math.Abs(sep_pos_y + a_half[1] - b_half[1]) < a_half[1] + b_half[1]);
    }

    /// <summary>
    /// C# % keeps the dividend's sign, so 270 becomes -90 and 540 becomes -180, but negative input
    /// is not raised, so -270 stays -270.
    /// </summary>
    public static float convert_360_degrees_to_180_degrees(float in_angle)
    {
        // wrap angle in zero to 360 degrees
        float wrappedDegrees = ( in_angle % 360.0f );

        // while the angle is above 180, we are going to subtract 360.
        return ( wrappedDegrees < 180.0f ) ? wrappedDegrees : wrappedDegrees - 360.0f;
    }

    public static bool is_point_in_circle(float x1, float y1, float x2, float y2, float r)
    {
        float dx = x1 - x2;
        float dy = y1 - y2;

        // Compares squared distance with r squared, avoiding a square root; a point exactly on the
        // circle counts as outside.
        return ((dx * dx) + (dy * dy)) < (r * r);
    }

    /// <summary>
    /// The index is masked to 0 to 31, so index 33 sets or clears bit 1.
    /// </summary>
    public static uint bitwise_value_set(uint value, int index, bool on_off)
    {
        if (on_off)
        {
            value |= (uint)(1 << (index & 31));
        }
        else
        {
            value &= ~((uint)1 << (index & 31));
        }
        return value;
    }

    /// <summary>
    /// A uint shift uses only the low five bits of the count, so index 32 reads bit 0.
    /// </summary>
    public static bool bitwise_value_get(uint value, int index)
    {
        if ((value & ((uint)1 << index)) == 0)
            return false;
        
        return true;
    }
	
	public static bool is_vector3_nan( Vector3 vect )
	{
		return ( float.IsNaN(vect.x)
			|| float.IsNaN(vect.y)
			|| float.IsNaN(vect.z) );
	}
	
	public static bool is_quaternion_nan( Quaternion quat )
	{
		return ( float.IsNaN(quat.w)
			|| float.IsNaN(quat.x)
			|| float.IsNaN(quat.y)
			|| float.IsNaN(quat.z) );
	}
}
