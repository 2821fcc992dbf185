/*
 * MonoBehaviour with a public Initialize whose body performs no work.
 */
using UnityEngine;

public class IngameMain : MonoBehaviour
{
	public void Initialize()
	{
	}
}
