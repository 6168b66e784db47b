/*
 * Holds a card's number, suite and color with its GameObject and Transform.
 */
using System;
using UnityEngine;

[Serializable]
public class CardClass
{	
	public int number;
	public int suite;
	public int color;
	public GameObject card;
	public Transform trans;
}
