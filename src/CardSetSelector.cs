/*
 * Spins its object and keeps one card set visible, the one chosen by UISettings.selectionSet. The
 * set comes from the mobile or desktop arrays according to mobileCardset, and its table is shown
 * only when showTable is on. Each Update compares the settings with the values it stored last
 * frame and changes objects only when they differ. The light's shadows follow fasterRender every
 * frame.
 */
using UnityEngine;
using System;

[Serializable]
public class CardSetSelector : MonoBehaviour
{	
	public int rotSpeed;
	public GameObject[] cards;
	public GameObject[] cardsMobile;
	public GameObject[] tables;
	public GameObject[] tablesMobile;
	/// <summary>
	/// -1 matches no set, so the first Update activates the chosen one.
	/// </summary>
	private int prevSet = -1;
	private bool prevShow;
	private bool prevMobile;
	public Light sceneLight;
	
	// Use this for initialization
	void Start ()
	{
		prevMobile = UISettings.mobileCardset;
		if(UISettings.fasterRender)
		{
			sceneLight.shadows = LightShadows.None;
		}
		// Stored inverted so the table block also runs on the first Update.
		prevShow = !UISettings.showTable;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(UISettings.fasterRender)
		{
			sceneLight.shadows = LightShadows.None;
		} else {
			sceneLight.shadows = LightShadows.Soft;
		}
		transform.Rotate(0,Time.deltaTime * rotSpeed,0);
		if(UISettings.selectionSet != prevSet) {
			// The four arrays are indexed in parallel; the loop runs to tables.Length, so each
			// other array needs at least that many entries.
			for(int i=0;i<tables.Length;i++) {
				cards[i].SetActive(false);
				tables[i].SetActive(false);
				cardsMobile[i].SetActive(false);
				tablesMobile[i].SetActive(false);
			}
			if(UISettings.mobileCardset) {
				cardsMobile[UISettings.selectionSet].SetActive(true);
				tablesMobile[UISettings.selectionSet].SetActive(UISettings.showTable);
			} else {
				cards[UISettings.selectionSet].SetActive(true);
				tables[UISettings.selectionSet].SetActive(UISettings.showTable);
			}
		}
		prevSet = UISettings.selectionSet;
		
		if(UISettings.mobileCardset != prevMobile) {
			if(UISettings.mobileCardset) {
				cards[UISettings.selectionSet].SetActive(false);
				tables[UISettings.selectionSet].SetActive(false);
				cardsMobile[UISettings.selectionSet].SetActive(true);
				tablesMobile[UISettings.selectionSet].SetActive(UISettings.showTable);
			} else {
				cardsMobile[UISettings.selectionSet].SetActive(false);
				tablesMobile[UISettings.selectionSet].SetActive(false);
				cards[UISettings.selectionSet].SetActive(true);
				tables[UISettings.selectionSet].SetActive(UISettings.showTable);
			}
		}
		
		prevMobile = UISettings.mobileCardset;
		
		if(UISettings.showTable != prevShow) {
			for(int i=0;i<tables.Length;i++) {
				tables[i].SetActive(false);
				tablesMobile[i].SetActive(false);
			}
			if(UISettings.showTable) {
				// Only the selected set's table comes back, from the array that matches
				// mobileCardset.
				tables[UISettings.selectionSet].SetActive(!UISettings.mobileCardset);
				tablesMobile[UISettings.selectionSet].SetActive(UISettings.mobileCardset);
			}
		}
		prevShow = UISettings.showTable;
	}
}
