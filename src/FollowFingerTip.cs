/*
 * Each frame, moves this object to tipToFollow's world position while that reference is assigned.
 */
using UnityEngine;

public class FollowFingerTip : MonoBehaviour
{
	public Transform tipToFollow;
	
	void Update ()
	{
        if (tipToFollow)
        {
			transform.position = tipToFollow.position;
		}
	}
}
