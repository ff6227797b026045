/*
 * Shows one randomly chosen ad object at start and opens a store page for the clicked ad's package
 * id.
 */
using UnityEngine;

public class IxmelixAdController : MonoBehaviour {
	public GameObject[] ixmelixAds;

	void Start () {

		//randomly activate one
		int random = Random.Range(0, ixmelixAds.Length);
		ixmelixAds[random].SetActive(true);
	}

	public void OnAdClicked (string packageId)
	{
		NativeHandler.ToURL ("https://play.google.com/store/apps/details?id="+ packageId);
	}
}
