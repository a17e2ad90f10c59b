// Stand-in for the ad component that receives the game's ADMOB_* messages: shows no ad, only keeps the names received.
using System.Collections.Generic;
using UnityEngine;

public class AdBridge : MonoBehaviour {
	public List<string> Messages = new List<string>();

	void ADMOB_Init() => Messages.Add("ADMOB_Init");
	void ADMOB_Prepare_Interstitial() => Messages.Add("ADMOB_Prepare_Interstitial");
}
