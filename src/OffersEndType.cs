/// <summary>
/// How an offer ends; None is the default zero value.
/// </summary>
public enum OffersEndType { None, TimeLimit, FameLimit, CardLimit }
