// Stand-in for the in-app billing plugin's manager (store not available here): the entry point the game reaches billing through.
using System.Collections.Generic;

public class InAppManager
{
	public static InAppManager Instance { get; } = new InAppManager();

	// The store's product ids, as the inspector would list them.
	public List<string> products = new List<string>();
	public global::Microtransactions.Billing Microtransactions { get; } = new global::Microtransactions.Billing();
}
