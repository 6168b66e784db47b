/*
 * Declares material arrays for the Inspector: six numbered Materials arrays, one Backs array and
 * six numbered Bases arrays.
 */
using UnityEngine;
using System;

[Serializable]
public class Cards : MonoBehaviour
{	
	public Material[] Materials1;
	public Material[] Materials2;
	public Material[] Materials3;
	public Material[] Materials4;
	public Material[] Materials5;
	public Material[] Materials6;
	public Material[] Backs;
	public Material[] Bases1;
	public Material[] Bases2;
	public Material[] Bases3;
	public Material[] Bases4;
	public Material[] Bases5;
	public Material[] Bases6;
}
