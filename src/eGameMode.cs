public enum eGameMode { eGM_Infinite, eGM_Endless, eGM_Mission, eGM_Event, eGM_Track, Campaign }
