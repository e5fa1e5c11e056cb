/// <summary>
/// Three mission states: Incomplete (0), Complete (1) and Received (2).
/// </summary>
public enum TrackMissionState { Incomplete, Complete, Received }
