using System;
using Protection;

/// <summary>
/// A stock of points (the energy) that refills by one point per ChargeTimeStep of server time, up
/// to ChargeLimit. The time of the last refill is saved, so time spent away counts too.
/// </summary>
public class Charger
{
    private string key;
    private int charge;
    private long lastChargeTicks;

    public int ChargeLimit;

    public Charger(string key, int limit, TimeSpan step)
    {
        this.key = key;
        ChargeLimit = limit;
        charge = limit;
        ChargeTimeStep = step;
    }

    public int Charge
    {
        get { return charge; }
    }

    public TimeSpan ChargeTimeStep { get; private set; }

    public bool IsFull
    {
        get { return charge >= ChargeLimit; }
    }

    /// <summary>
    /// Time left until the next point; zero while full.
    /// </summary>
    public TimeSpan NextChargeTime
    {
        get { return IsFull ? TimeSpan.Zero : new TimeSpan(Math.Max(0, lastChargeTicks + ChargeTimeStep.Ticks - SetupManager.ServerTime.Ticks)); }
    }

    public void Increse(int amount)
    {
        charge = Math.Min(ChargeLimit, charge + amount);
    }

    public void Decrease(int amount)
    {
        charge = Math.Max(0, charge - amount);
    }

    public void SetChargeTime(TimeSpan step)
    {
        ChargeTimeStep = step;
    }

    /// <summary>
    /// Adds one point for each whole step passed since the last refill and keeps the remainder.
    /// While full (or when the clock went back) the refill clock restarts now.
    /// </summary>
    public void Update()
    {
        long now = SetupManager.ServerTime.Ticks;
        if (IsFull || now < lastChargeTicks)
        {
            lastChargeTicks = now;
            return;
        }
        long steps = (now - lastChargeTicks) / ChargeTimeStep.Ticks;
        if (steps > 0)
        {
            charge = (int)Math.Min(ChargeLimit, charge + steps);
            lastChargeTicks += steps * ChargeTimeStep.Ticks;
        }
    }

    public void Load()
    {
        charge = ProtectedPlayerPrefs.GetInt(key, ChargeLimit);
        lastChargeTicks = ProtectedPlayerPrefs.GetLong(key + " time", SetupManager.ServerTime.Ticks);
    }

    public void Save()
    {
        ProtectedPlayerPrefs.SetInt(key, charge);
        ProtectedPlayerPrefs.SetValue(key + " time", lastChargeTicks);
    }
}
