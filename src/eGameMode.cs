/// <summary>
/// eGM_Endless and eGM_Track equal eGM_Infinite (0), Campaign equals eGM_Mission (1), and eGM_Event
/// is 2.
/// </summary>
public enum eGameMode { eGM_Infinite, eGM_Endless = eGM_Infinite, eGM_Mission, eGM_Event, eGM_Track = eGM_Infinite, Campaign = eGM_Mission }
