/*
 * Shows only the skin mesh indexed by UnitSkin, and none once the unit is dead.
 */
using UnityEngine;

public class Unit : MonoBehaviour
{
	public GameObject[] SkinMeshes;

	public void SetInfo(Packets.UnitInfo info)
	{
		for (int i = 0; i < SkinMeshes.Length; i++)
		{
			SkinMeshes[i].SetActive(info.Alive && i == info.UnitSkin);
		}
	}
}
