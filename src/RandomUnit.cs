/*
 * At start, deactivates every listed unit and then activates one chosen at random.
 */
using UnityEngine;

public class RandomUnit : MonoBehaviour
{
	public GameObject[] Units;
	// Use this for initialization
	void Start () {
		foreach (var unit in Units)
		{
			unit.SetActive(false);
		}

		Units[Random.Range(0, Units.Length)].SetActive(true);
	}
}
