/*
 * Sets one shared material on every listed renderer by food-state name; the kitchen passes Raw,
 * Ready or Burnt.
 */
using System;
using UnityEngine;

namespace FLProject{
	public class FoodStateMaterial : MonoBehaviour {
		[Header("Renderers to influence")]
		[SerializeField] Renderer[] m_Rendrers;
		[Header("States and corresponding materials")]
		[SerializeField] FoodStateMaterialSet[] m_Sets;

		public void ApplySet(string sSetName){
			FoodStateMaterialSet set = GetSet(sSetName);

			if(set != null){
				foreach(Renderer r in m_Rendrers){
					r.sharedMaterial = set._material;
				}
			}
		}

		/// <summary>
		/// The first set with an exactly equal name wins; no match leaves the materials unchanged.
		/// </summary>
		FoodStateMaterialSet GetSet(string sName){
			foreach(FoodStateMaterialSet set in m_Sets){
				if(set._stateName == sName){
					return set;
				}
			}

			return null;
		}
	}

	[Serializable]
	public class FoodStateMaterialSet{
		public string _stateName = "";
		public Material _material;
	}
}
