/*
 * Fills two UI labels once at start with the stored best close-call count and the money total.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScorePrinter : MonoBehaviour {

	public Text highscore;
	public Text money;

	void Start () {
		highscore.text = "BEST: " + PrefsHelper.GetInt ("highscore_int") + " CLOSE CALLS";
		money.text = "$" + PrefsHelper.GetMoney ();
    }

}
