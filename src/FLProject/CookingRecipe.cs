/*
 * Data asset for a recipe cooked at the kitchen. It adds to the base crafting recipe the stove and
 * water needs, a vessel, an overcook window and the ideal fireplate setting, all set in the
 * inspector and exposed read-only.
 */
using UnityEngine;

namespace FLProject{
	[CreateAssetMenu(fileName = "CookingRecipe", menuName = "Recipes/CookingRecipe")]
	public class CookingRecipe : CraftingRecipe{
		public enum Vessel{
			SmallPot,
			BigPot,
			SaucePan,
			FryingPan,
			Kettle,
			None,
		}

		[Header("Cooking")]
		[SerializeField] bool _requiresBurningStove = false;
		[SerializeField] float _requiredWater = 0;
		[SerializeField] Vessel _vessel = Vessel.SmallPot;
		[Tooltip("Time after done to get ruined by still cooking (hours)")]
		[SerializeField] float _timeToOvercook = 1.0f;
		[Header("Fireplate setting for perfect result")]
		[SerializeField] int _perfectFireplateSetting = 1;
		[Header("Resulting perfect item(s)")]
		[SerializeField] Ingredient[] m_ResultingPerfectItems;

		public Ingredient[] ResultingPerfectItems{
			get{
				return m_ResultingPerfectItems;
			}
		}

		public bool RequiresBurningStove{
			get{
				return _requiresBurningStove;
			}
		}

		/// <summary>
		/// Time after done to get ruined by still cooking (hours)
		/// </summary>
		public float TimeToOvercook{
			get{
				return _timeToOvercook;
			}
		}

		public float WaterUsage{
			get{
				return _requiredWater;
			}
		}

		public Vessel GetVessel(){
			return _vessel;
		}

		/// <summary>
		/// Only an exact match counts: a recipe set to 1 accepts setting 1 and rejects 0 or 2.
		/// </summary>
		public bool IsPerfectFireplateSetting(int iSet)
        {
			return iSet == _perfectFireplateSetting;
        }
	}
}
