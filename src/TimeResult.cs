/*
 * A time value with a flag telling whether getting it succeeded.
 */
using System;

public class TimeResult
{
    public bool success;
    public DateTime time;
}
