/*
 * Runs the cooking station: a stove with per-slot fireplates, a cold slot for dishes made without
 * heat, and shared stores of firewood and water. Start loads the recipe assets and sorts them by
 * localized name. On each game-time tick, TimeHasChanged holds or advances the slots depending on
 * whether the stove burns, and drives steam, smoke, the raw, ready and burnt materials and one
 * ready notice per slot. StartCooking, StartMaking and MakeInstantly take ingredients from kitchen
 * storage or the player's inventory, plus water. Saving writes tagged text sections;
 * LoadInformation restores numbers and slot data, and PostLoad must follow it to rebuild vessels,
 * effects and running recipes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FLProject{
	public class Kitchen : CraftingStation, IInteractive, ITimeHasChangedListener, ISaveManager, IKitchen{
		/// <summary>
		/// Upper bound for m_fWater, applied through AddWater; bucket water is refused once the
		/// store reaches it.
		/// </summary>
		[SerializeField] float m_fMaxWaterStored = 10.0f;
		[SerializeField] Item m_Storage;

		[SerializeField] GameObject[] m_SmallPots;
		[SerializeField] GameObject[] m_BigPots;
		[SerializeField] GameObject[] m_SaucePans;
		[SerializeField] GameObject[] m_FryingPans;
		[SerializeField] GameObject[] m_Kettles;
		[SerializeField] GameObject[] m_CookingFX;
		[SerializeField] AudioClip[] m_CookingAudioClips;

		[SerializeField] AudioClip[] m_AddWaterClips;
		[SerializeField] AudioClip[] m_AddFirewoodClips;

		Stove m_Stove;
		CraftingSlot m_ColdSlot;
		ParticleSystem m_psChimneySmoke;
		Light m_StoveSlotsLight;
		float m_fStoveSlotsLightIntensity;
		GameObject[] m_SlotFXs;

		/// <summary>
		/// Firewood and water both start at 10. Firewood has no upper limit, while added water goes
		/// through the clamp in AddWater.
		/// </summary>
		float m_fFirewood = 10.0f;
		float m_fWater = 10.0f;

		public enum CookingFX{
			Steam,
			Smoke,
			Fire,
		}

		/// <summary>
		/// Assigned in Awake, so the last Kitchen to wake becomes the shared instance.
		/// </summary>
		public static Kitchen Instance;
		/// <summary>
		/// m_Recipes holds every cooking recipe found at Start, sorted by localized name.
		/// m_UnlockedRecipes is the usable subset: it starts from each recipe's Locked flag and
		/// grows through UnlockRecipe or loading.
		/// </summary>
		List<CookingRecipe> m_Recipes = new List<CookingRecipe>();
		List<CraftingRecipe> m_UnlockedRecipes = new List<CraftingRecipe>();
		/// <summary>
		/// One flag per cooking slot. It becomes true once the ready message has been shown for the
		/// current dish and is cleared when StartCooking fills the slot.
		/// </summary>
		bool[] _notifications;

		//Save-related
		public (int, int) LoadedSeasonID{get; set;} = (-1, -1);

		public override void Awake(){
			Instance = this;
			base.Awake();

			m_Stove = GetComponent<Stove>();
			m_ColdSlot = transform.Find("ColdSlot").GetComponent<CraftingSlot>();
			m_SlotFXs = new GameObject[SlotCount];
			m_psChimneySmoke = transform.Find("ChimneySmokeFX").GetComponent<ParticleSystem>();
			m_StoveSlotsLight = transform.Find("StoveSlotsLight").GetComponent<Light>();
			// Sized from m_Slots after base.Awake has run, so each cooking slot gets one
			// notification flag.
			_notifications = new bool[m_Slots.Length];
			for(int iSlot = 0; iSlot < m_Slots.Length; iSlot++){
				_notifications[iSlot] = false;
			}
		}

		void Start(){
			// Loads every CraftingRecipe asset under the Resources path Recipes/Cooking. The
			// exact-type check below keeps only plain CookingRecipe instances, so subclasses are
			// skipped too.
			CraftingRecipe[] allRecipes = Resources.LoadAll<CraftingRecipe>("Recipes/Cooking");

			foreach(CraftingRecipe recipe in allRecipes){
				if(recipe.GetType() == typeof(CookingRecipe)){
					m_Recipes.Add((CookingRecipe)recipe);

					// Recipes not flagged Locked are usable from the start; locked ones need
					// UnlockRecipe or a save that lists them.
					if(!recipe.Locked){
						m_UnlockedRecipes.Add(recipe);
					}
				}
			}

			Debug.Log("Kitchen has found " + m_Recipes.Count + " recipes.");
			SortRecipes();

			//make sure firepaltes are off
			for(int i = 0; i < m_Slots.Length; i++){
				// Every fireplate starts at radius 0.
				m_Slots[i].GetComponent<StoveFireplate>().SetRadius(0);
			}

			TimeController.Instance.SubscribeTimeHasChangedListener(this);
		}

		void Update(){
			// Each frame, scales the intensity computed by RefreshStoveSlotsLight by the stove's
			// normalized firelight. The stored value stays 0 until ChangeFireplateRadius first
			// runs.
			m_StoveSlotsLight.intensity = m_fStoveSlotsLightIntensity * m_Stove.GetFirelightIntensityNorm();
		}

		public void GetInteractions(List<Interaction> list){
			// When the version data locks the kitchen, the same interaction only makes the player
			// speak a line instead of opening the window.
			if(Version.Instance.GetVersionData.LockKitchen){
				list.Add(new Interaction("UseStation", null, gameObject, LockedMessage));
			}else{
				list.Add(new Interaction("UseStation", null, gameObject, OpenUI));
			}
		}

		public override void OpenUI(){
            GUIManager.Instance.OpenKitchenWindow(this);
			// Marks the player as present. TimeHasChanged advances the cold slot only while this
			// is true, and OnUIClosed clears it.
			m_bPlayerAtStation = true;
			GUIKnowledgeBase.Instance.TryToShowTopic("CookingKitchen");
        }

		void LockedMessage(){
			Player.Instance.SpeakAbility.Speak("Demo_KitchenLocked");
		}

		public void OnUIClosed(){
			m_bPlayerAtStation = false;
		}

		public void TimeHasChanged(DateTime date){
			// Uses the time controller's last step rather than the date argument; deltaSeconds
			// feeds OnTimePassed for every busy slot.
			TimeSpan deltaTime = TimeController.Instance.DeltaTimeSpan;
			float deltaSeconds = (float)deltaTime.TotalSeconds;

			for(int iSlot = 0; iSlot < m_Slots.Length; iSlot++){
				CraftingSlot cs = m_Slots[iSlot];
				// Every slot, busy or not, is put on hold whenever the stove is not burning.
				cs.SetOnHold(!m_Stove.IsBurning());

				if(cs.IsBusy()){
					// Allowed overtime in seconds before the dish burns: hours × 3600 ÷ slot
					// efficiency. For example, TimeToOvercook 1 with efficiency 2 gives 1800, and
					// with efficiency 0.5 gives 7200.
					float totalTime = ((CookingRecipe)cs.GetRecipe()).TimeToOvercook * 3600.0f / cs.Efficiency;
					float overtime = cs.GetOverTime();

					// Past the window, steam is swapped for smoke while the stove burns, and smoke
					// is removed when it is out. The HasFXAt checks avoid spawning a second copy
					// of the same effect here.
					if(overtime > totalTime){ //overtime is overcooked
						if(HasFXAt(cs, CookingFX.Steam)){
							DestroyFXAtSlot(cs, CookingFX.Steam);
						}

						if(m_Stove.IsBurning()){
							if(!HasFXAt(cs, CookingFX.Smoke)){
								SpawnFXAtSlot(cs, CookingFX.Smoke);
							}
						}else{
							if(HasFXAt(cs, CookingFX.Smoke)){
								DestroyFXAtSlot(cs, CookingFX.Smoke);
							}
						}
					}else{ //not overcooked
						if(m_Stove.IsBurning()){
							if(!HasFXAt(cs, CookingFX.Steam)){
								SpawnFXAtSlot(cs, CookingFX.Steam);
							}
						}else{
							if(HasFXAt(cs, CookingFX.Steam)){
								DestroyFXAtSlot(cs, CookingFX.Steam);
							}
						}
					}

					// Fires once per dish: only while the food is ready but not yet burnt and the
					// slot's flag is still false.
					if(overtime > 0.0f && overtime < totalTime && !_notifications[iSlot]){
						_notifications[iSlot] = true;
						GUIManager.Instance.GUITwitter.ShowMessage(LocalizedTexts.Get(cs.GetRecipe().name), "Kitchen");
					}

					FoodStateMaterial fsm = cs.GetComponentInChildren<FoodStateMaterial>();
					if(fsm != null){
						// The material state comes from overtime: 0 or less stays Raw, between 0
						// and totalTime is Ready, and totalTime or more is Burnt. For example,
						// overtime 900 with totalTime 1800 shows Ready.
						string result = "Raw";

						if(overtime > 0){
							if(overtime < totalTime){
								result = "Ready";
							}else{
								result = "Burnt";
							}
						}

						fsm.ApplySet(result);
					}

					// Time is advanced only after the effect and material checks, so those use the
					// overtime read before this step.
					cs.OnTimePassed(deltaSeconds);
				}
			}

			// The cold slot runs at three times game speed and only while the player is at the
			// station; a 60 s step advances it by 180 s.
			if(m_ColdSlot && m_ColdSlot.IsBusy() && IsPlayerAtStation()){
				m_ColdSlot.OnTimePassed(deltaSeconds * 3.0f);
			}

			var emission = m_psChimneySmoke.emission;
			// Chimney smoke follows the stove: emission is toggled on each step, and the system is
			// restarted if it has stopped.
			emission.enabled = m_Stove.IsBurning();

			if(emission.enabled && !m_psChimneySmoke.isPlaying){
				m_psChimneySmoke.Play();
			}
		}

		public override bool OnItemAdded(Item item, float fAmount, ItemContainer sourceContainer, GUIItemSlot slot){
			//Check if it's a bucket:
			Bucket bucket = item.GetComponent<Bucket>();
			// A water bucket adds ceil(5 × Fill) units, so Fill 0.3 gives ceil(1.5) = 2. The
			// bucket is emptied only if the store was below its maximum, and AddWater clamps the
			// total, so a store of 9 with max 10 ends at 10.
			if(bucket != null && bucket.IsFilledWith(Fluid.Type.Water)){
				float fToAdd = Mathf.CeilToInt(5.0f * bucket.Fill);

				if(m_fWater < m_fMaxWaterStored){
					AddWater(fToAdd);
					bucket.OnEmptied();

					Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_AddWaterClips[UnityEngine.Random.Range(0, m_AddWaterClips.Length)]);

					return true;
				}else{
					// With a full store, the bucket is kept and the item falls through to the
					// firewood check below.
					Player.Instance.SpeakAbility.Speak("Kitchen_WaterFull");
				}
			}

			// Any item with a burn value counts as fuel. BurnValue × fAmount is added, for example
			// 2 × 3 = 6, and (int)fAmount items leave the source container.
			if(item.ItemData.BurnValue > 0){ //Firewood:
				AddBurnValue(item.ItemData.BurnValue * fAmount);
				sourceContainer.RemoveItem(item, (int)fAmount, false);
				QuestManager.Instance.OnQuestEvent(Quest.Event.FirewoodAddedToKitchen);

				Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_AddFirewoodClips[UnityEngine.Random.Range(0, m_AddFirewoodClips.Length)]);

				return true;
            }

			// Returning false tells the caller the kitchen did not take the item.
			return false;
		}

		public void AddWater(float f){
			m_fWater += f;
			// The clamp also keeps a negative argument from pushing the store below 0.
			m_fWater = Mathf.Clamp(m_fWater, 0.0f, m_fMaxWaterStored);
		}

		public void AddBurnValue(float burnValue){
			m_fFirewood += burnValue;
		}

		public void RemoveFirewood(float fAmount){
			m_fFirewood -= fAmount;
			// Floors at 0, so the stock never goes negative through this method.
			if(m_fFirewood < 0.0f){
				m_fFirewood = 0.0f;
			}
		}

		public void StartCooking(int iSlotID, CookingRecipe recipe){
			//Place a vessel (some are while fried):
			GameObject vessel = Instantiate(GetVessel(recipe.GetVessel()));
			vessel.transform.position = Player.Instance.transform.position + Vector3.up;
			vessel.transform.SetParent(m_Slots[iSlotID].transform, true);
			vessel.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0.0f, 360.0f), Space.World);
			m_Slots[iSlotID].AddVisualItem(vessel, 0.0f, Player.Instance.Inventory.Backpack.transform, m_Slots[iSlotID].transform);

			// Resets the ready notice so the new dish announces itself once.
			_notifications[iSlotID] = false;

			//Place (possible) second visual clue (some vessels have a second object, some don't):
			if(recipe.GetVessel() == CookingRecipe.Vessel.FryingPan){
				GameObject visualization = Instantiate(recipe.VisualizationPrefab);
				Transform spawnTrans = vessel.transform.FindTransform("Spawn");
				Transform parent = null;
				if(spawnTrans){
					parent = spawnTrans;
				}else{
					parent = m_Slots[iSlotID].transform;
				}
				visualization.transform.position = Player.Instance.transform.position + Vector3.up;
				visualization.transform.SetParent(m_Slots[iSlotID].transform, true);
				visualization.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0.0f, 360.0f), Space.World);
				m_Slots[iSlotID].AddVisualItem(visualization, 1.0f, Player.Instance.Inventory.Backpack.transform, parent);
			}

			SpawnFXAtSlot(m_Slots[iSlotID], CookingFX.Steam);
			SetSlotAudio(m_Slots[iSlotID], GetAudioClip(recipe.GetVessel()));
			m_Slots[iSlotID].StartCrafting(recipe);

			//remove ingredients from inventory
			for(int i = 0; i < recipe.Ingredients.Length; i++){
				Ingredient current = recipe.Ingredients[i];

				//First, check local backpack:
				if(m_Storage.ItemContainer.Contains(current._itemData, current._fAmount)){ //remove from Kitchen storage
					m_Storage.ItemContainer.RemoveItemsByData(current._itemData, (int)current._fAmount);
				}else{
					Player.Instance.Inventory.RemoveItem(current._itemData, (int)current._fAmount);
				}
			}

			//remove multi-ingredients from inventory
			if(recipe.MultiIngredients != null){
				for(int i = 0; i < recipe.MultiIngredients.Length; i++){
					MultiIngredient currentMulti = recipe.MultiIngredients[i];

					for(int j = 0; j < currentMulti._ings.Length; j++){
						Ingredient current = currentMulti._ings[j];

						//First, check local backpack:
						if(m_Storage.ItemContainer.Contains(current._itemData, current._fAmount)){
							m_Storage.ItemContainer.RemoveItemsByData(current._itemData, (int)current._fAmount);
							break;
						}else if(Player.Instance.Inventory.Contains(current._itemData, current._fAmount)){
							Player.Instance.Inventory.RemoveItem(current._itemData, (int)current._fAmount);
							break;
						}
					}
				}
			}

			//return items to inventory
			if(recipe.ReturnedIngredients != null){
				for(int i = 0; i < recipe.ReturnedIngredients.Length; i++){
					Ingredient current = recipe.ReturnedIngredients[i];

					Player.Instance.Inventory.AddItemsToInventory(current._itemData, (int)current._fAmount);
					InfoAmountItemsInventory.Instance.RefreshNumberOfItems(current._itemData.Icon, (int)current._fAmount, true);
				}
			}

			// Water is charged once per start, after all items are handled.
			m_fWater -= recipe.WaterUsage;
		}

		/// <summary>
		/// Cold-slot counterpart of StartCooking. Returned ingredients are
		/// not handled here.
		/// </summary>
		public void StartMaking(CookingRecipe recipe){
			// The cold slot gets no vessel, effects, audio or notice; it only starts crafting,
			// then charges items and water as StartCooking does.
			m_ColdSlot.StartCrafting(recipe);

			//remove ingredients from inventory
			for(int i = 0; i < recipe.Ingredients.Length; i++){
				Ingredient current = recipe.Ingredients[i];

				//First, check local backpack:
				if(m_Storage.ItemContainer.Contains(current._itemData, current._fAmount)){ //remove from Kitchen storage
					m_Storage.ItemContainer.RemoveItemsByData(current._itemData, (int)current._fAmount);
				}else{
					Player.Instance.Inventory.RemoveItem(current._itemData, (int)current._fAmount);
				}
			}

			//remove multi-ingredients from inventory
			if(recipe.MultiIngredients != null){
				for(int i = 0; i < recipe.MultiIngredients.Length; i++){
					MultiIngredient currentMulti = recipe.MultiIngredients[i];

					for(int j = 0; j < currentMulti._ings.Length; j++){
						Ingredient current = currentMulti._ings[j];

						//First, check local backpack:
						if(m_Storage.ItemContainer.Contains(current._itemData, current._fAmount)){
							m_Storage.ItemContainer.RemoveItemsByData(current._itemData, (int)current._fAmount);
							break;
						}else if(Player.Instance.Inventory.Contains(current._itemData, current._fAmount)){
							Player.Instance.Inventory.RemoveItem(current._itemData, (int)current._fAmount);
							break;
						}
					}
				}
			}

			m_fWater -= recipe.WaterUsage;
		}

		public void MakeInstantly(CookingRecipe recipe){
			// Starts the cold-slot recipe and skips it at once, then charges ingredients and water
			// the same way StartMaking does.
			m_ColdSlot.StartCrafting(recipe);
			m_ColdSlot.Skip();

			//remove ingredients from inventory
			for(int i = 0; i < recipe.Ingredients.Length; i++){
				Ingredient current = recipe.Ingredients[i];

				//First, check local backpack:
				if(m_Storage.ItemContainer.Contains(current._itemData, current._fAmount)){ //remove from Kitchen storage
					m_Storage.ItemContainer.RemoveItemsByData(current._itemData, (int)current._fAmount);
				}else{
					Player.Instance.Inventory.RemoveItem(current._itemData, (int)current._fAmount);
				}
			}

			//remove multi-ingredients from inventory
			if(recipe.MultiIngredients != null){
				for(int i = 0; i < recipe.MultiIngredients.Length; i++){
					MultiIngredient currentMulti = recipe.MultiIngredients[i];

					for(int j = 0; j < currentMulti._ings.Length; j++){
						Ingredient current = currentMulti._ings[j];

						//First, check local backpack:
						if(m_Storage.ItemContainer.Contains(current._itemData, current._fAmount)){
							m_Storage.ItemContainer.RemoveItemsByData(current._itemData, (int)current._fAmount);
							break;
						}else if(Player.Instance.Inventory.Contains(current._itemData, current._fAmount)){
							Player.Instance.Inventory.RemoveItem(current._itemData, (int)current._fAmount);
							break;
						}
					}
				}
			}

			m_fWater -= recipe.WaterUsage;
		}

		public void ClearSlot(CraftingSlot slot){
			slot.Clear();
		}

		public void ChangeFireplateRadius(int iSlotID, int iDir){
			// Takes a 1-based slot number, so 1 means m_Slots[0]. GetFireplateRadius and
			// GetHotSlotEfficiency instead take 0-based indices.
			iSlotID = iSlotID - 1;

			// Only iDir == 1 increases the radius; any other value, not just -1, decreases it.
			if(iDir == 1){
				m_Slots[iSlotID].GetComponent<StoveFireplate>().IncreaseRadius();
			}else{
				m_Slots[iSlotID].GetComponent<StoveFireplate>().DecreaseRadius();
			}

			// Recomputes the summed light intensity that Update scales by the stove's firelight.
			RefreshStoveSlotsLight();
		}

		public int GetFireplateRadius(int iSlotID){
			return m_Slots[iSlotID].GetComponent<StoveFireplate>().CurrentSetting;
		}

		void SpawnFXAtSlot(CraftingSlot cs, CookingFX fxMode){
			// Instantiates the prefab whose name contains the mode name. It is placed at and
			// parented to the slot's FX child when present, otherwise to the slot itself.
			GameObject go = Instantiate(GetFXPrefab(fxMode));

			Transform placeholder = cs.transform.FindTransform("FX");
			if(placeholder){
				go.transform.position = placeholder.position;
				go.transform.SetParent(placeholder, true);
			}else{
				go.transform.position = cs.transform.position;
				go.transform.SetParent(cs.transform, true);
			}
		}

		void DestroyFXAtSlot(CraftingSlot cs, CookingFX fxMode){
			// Effects are identified by a particle system name containing the mode name, such as
			// Steam, and only the first match is destroyed.
			ParticleSystem[] psfx = cs.GetComponentsInChildren<ParticleSystem>();

			foreach(ParticleSystem ps in psfx){
				if(ps.name.Contains(fxMode + "")){
					Debug.Log("Destroying " + ps.name + " at " + cs.name);
					Destroy(ps.gameObject);
					return;
				}
			}
		}

		bool HasFXAt(CraftingSlot cs, CookingFX fxMode){
			// Uses the same name match as DestroyFXAtSlot, searching the slot's child particle
			// systems.
			ParticleSystem[] psfx = cs.GetComponentsInChildren<ParticleSystem>();

			foreach(ParticleSystem ps in psfx){
				if(ps.name.Contains(fxMode + "")){
					return true;
				}
			}

			return false;
		}

		public GameObject GetFXPrefab(CookingFX fxMode){
			// Returns the first prefab whose name contains the mode name, or null when none does.
			foreach(GameObject go in m_CookingFX){
				if(go.name.Contains(fxMode + "")){
					return go;
				}
			}

			return null;
		}

		void SetSlotAudio(CraftingSlot cs, AudioClip ac){
			cs.SetAudioClip(ac);
		}

		void RefreshStoveSlotsLight(){
			// Sums each fireplate's efficiency multiplier and divides by 4. For example,
			// multipliers 1, 0.5, 0 and 0 give 1.5 / 4 = 0.375.
			m_fStoveSlotsLightIntensity = 0.0f;

			foreach(CraftingSlot cs in m_Slots){
				m_fStoveSlotsLightIntensity += cs.GetComponent<StoveFireplate>().GetEfficiencyMul();
			}

			m_fStoveSlotsLightIntensity /= 4.0f;
		}

		public GameObject GetVessel(CookingRecipe.Vessel vesselType){
			// Each vessel type picks a random prefab from its own array; None, or any unmatched
			// value, falls back to a small pot.
			if(vesselType == CookingRecipe.Vessel.BigPot){
				return m_BigPots[UnityEngine.Random.Range(0, m_BigPots.Length)];
			}

			if(vesselType == CookingRecipe.Vessel.SmallPot){
				return m_SmallPots[UnityEngine.Random.Range(0, m_SmallPots.Length)];
			}

			if(vesselType == CookingRecipe.Vessel.SaucePan){
				return m_SaucePans[UnityEngine.Random.Range(0, m_SaucePans.Length)];
			}

			if(vesselType == CookingRecipe.Vessel.FryingPan){
				return m_FryingPans[UnityEngine.Random.Range(0, m_FryingPans.Length)];
			}

			if(vesselType == CookingRecipe.Vessel.Kettle){
				return m_Kettles[UnityEngine.Random.Range(0, m_Kettles.Length)];
			}

			return m_SmallPots[UnityEngine.Random.Range(0, m_SmallPots.Length)];
		}

		public AudioClip GetAudioClip(CookingRecipe.Vessel vesselType){
			// Frying pans look for clips whose names contain Fry, and every other vessel for Boil.
			// A random match is returned, or the first clip in the array when nothing matches.
			string name = "Boil";

			if(vesselType == CookingRecipe.Vessel.FryingPan){
				name = "Fry";
			}

			List<AudioClip> acs = new List<AudioClip>();
			foreach(AudioClip ac in m_CookingAudioClips){
				if(ac.name.Contains(name)){
					acs.Add(ac);
				}
			}
			if(acs.Count == 0){
				return m_CookingAudioClips[0];
			}

			return acs[UnityEngine.Random.Range(0, acs.Count)];
		}

		public float GetHotSlotEfficiency(int iSlotID){
			return m_Slots[iSlotID].Efficiency;
		}

		public Stove GetStove(){
			return m_Stove;
		}

		public Item GetStorage(){
			return m_Storage;
		}

		public CraftingSlot GetColdSlot(){
			return m_ColdSlot;
		}

		public float GetFirewoodLeft(){
			return m_fFirewood;
		}

		public float GetWaterLeft(){
			return m_fWater;
		}

		/// <summary>
		/// True only if one source alone holds the full amount. So 2 in storage plus 1 in the
		/// inventory do not satisfy an amount of 3, matching how StartCooking removes from a single
		/// source.
		/// </summary>
		public bool HasIngredient(Ingredient ingredient){
			if(m_Storage.ItemContainer.Contains(ingredient._itemData, ingredient._fAmount)){
				return true;
			}else if(Player.Instance.Inventory.Contains(ingredient._itemData, ingredient._fAmount)){
				return true;
			}

			return false;
		}

		/// <summary>
		/// Satisfied by any single alternative; an empty list returns false.
		/// </summary>
		public bool HasMultiIngredient(MultiIngredient multi){
			for(int i = 0; i < multi._ings.Length; i++){
				if(HasIngredient(multi._ings[i])){
					return true;
				}
			}

			return false;
		}

		public bool HasWater(float fAmount){
			return m_fWater >= fAmount;
		}

		public List<CookingRecipe> GetRecipes(){
			return m_Recipes;
		}

		/// <summary>
		/// Compares asset names exactly and returns the first hit, or null.
		/// </summary>
		public CookingRecipe GetRecipeByName(string sName){
			foreach(CookingRecipe recipe in m_Recipes){
				if(recipe.name == sName){
					return recipe;
				}
			}

			return null;
		}

		#region ISaveManager methods
		public string SaveInformation(){
			// Builds tagged sections in a fixed order: Basic as firewood:water, Stove, ColdSlot,
			// Slot0 through the last slot, then Recipes as comma-separated names. For example:
			// Basic>8:5<BasicStove>…<Stove…Recipes>A,B<Recipes.
			string finalInfo = "";

			//Basic information
			string basicInfo = "Basic>";
			basicInfo += m_fFirewood + ":";
			basicInfo += m_fWater;
			basicInfo += "<Basic";

			//Stove information (state):
			string stoveInfo = "Stove>";
			stoveInfo += m_Stove.GetSaveData();
			stoveInfo += "<Stove";

			//Cold slot information:
			string coldSlotInfo = "ColdSlot>";
			coldSlotInfo += m_ColdSlot.GetSaveData();
			coldSlotInfo += "<ColdSlot";

			//Cooking slots information:
			string[] allSlotsInfo = new string[m_Slots.Length];
			for(int i = 0; i < m_Slots.Length; i++){
				allSlotsInfo[i] = "Slot" + i + ">";
				allSlotsInfo[i] += m_Slots[i].GetSaveData();
				allSlotsInfo[i] += "<Slot" + i;
			}

			//Unlocked recipes:
			string recipesInfo = "Recipes>";
			for(int i = 0; i < m_UnlockedRecipes.Count; i++){
				recipesInfo += m_UnlockedRecipes[i].name;
				// Commas go only between names, so an empty unlocked list writes Recipes><Recipes.
				if(i < m_UnlockedRecipes.Count - 1){
					recipesInfo += ",";
				}
			}
			recipesInfo += "<Recipes";

			finalInfo += basicInfo;
			finalInfo += stoveInfo;
			finalInfo += coldSlotInfo;
			for(int i = 0; i < m_Slots.Length; i++){
				finalInfo += allSlotsInfo[i];
			}
			finalInfo += recipesInfo;

			return finalInfo;
		}

		public void LoadInformation(string info){
			// Each section is pulled out by its opening and closing tags. The Recipes section is
			// optional and stays empty when its tag is missing.
			string basicInfo = info.ExtractString("Basic>", "<Basic");
			string stoveInfo = info.ExtractString("Stove>", "<Stove");
			string coldSlotInfo = info.ExtractString("ColdSlot>", "<ColdSlot");
			string[] slotInfos = new string[m_Slots.Length];
			for(int i = 0; i < m_Slots.Length; i++){
				slotInfos[i] = info.ExtractString("Slot" + i + ">", "<Slot" + i);
			}
			string recipesInfo = "";
			if(info.Contains("Recipes>")){
				recipesInfo = info.ExtractString("Recipes>", "<Recipes");
			}

			// Splits Basic on ':' into firewood at index 0 and water at index 1, the order
			// SaveInformation wrote them.
			string[] splitBasicInfo = basicInfo.Split(':');
			m_fFirewood = Utils.GetFloat(splitBasicInfo[0]);
			m_fWater = Utils.GetFloat(splitBasicInfo[1]);
			m_Stove.SetupFromData(stoveInfo);
			m_ColdSlot.SetupFromData(coldSlotInfo);
			for(int i = 0; i < m_Slots.Length; i++){
				m_Slots[i].SetupFromData(slotInfos[i]);
			}

			//Setting up recipes:
			if(recipesInfo != ""){
				string[] reciepNames = recipesInfo.Split(',');
				foreach(string recipeName in reciepNames){
					UnlockRecipe(recipeName);
				}
			}

			SortRecipes();
		}

		public void PostLoad(){
			//Handle properly cold slot first
			if(m_ColdSlot.GetLoadedRecipeName() != ""){
				CookingRecipe recipe = GetRecipeByName(m_ColdSlot.GetLoadedRecipeName());
				if(recipe != null){
					m_ColdSlot.ContinueCrafting(recipe);
				}else{
					Debug.LogError("Unable to find a recipe '" + m_ColdSlot.GetLoadedRecipeName() + "'");
				}
			}

			//Handle properly cooking slots:
			for(int i = 0; i < m_Slots.Length; i++){
				if(m_Slots[i].GetLoadedRecipeName() != ""){
					CookingRecipe recipe = GetRecipeByName(m_Slots[i].GetLoadedRecipeName());
					// Rebuilds the same vessel, frying-pan visualization, steam and audio as
					// StartCooking. It then resumes the recipe instead of restarting it, so no
					// items or water are charged again.
					if(recipe != null){
						//Place a vessel (some are while fried):
						GameObject vessel = Instantiate(GetVessel(recipe.GetVessel()));
						vessel.transform.position = Player.Instance.transform.position + Vector3.up;
						vessel.transform.SetParent(m_Slots[i].transform, true);
						vessel.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0.0f, 360.0f), Space.World);
						m_Slots[i].AddVisualItem(vessel, 0.0f, Player.Instance.Inventory.Backpack.transform, m_Slots[i].transform);

						//Place (possible) second visual clue (some vessels have a second object, some don't):
						if(recipe.GetVessel() == CookingRecipe.Vessel.FryingPan){
							GameObject visualization = Instantiate(recipe.VisualizationPrefab);
							Transform spawnTrans = vessel.transform.FindTransform("Spawn");
							Transform parent = null;
							if(spawnTrans){
								parent = spawnTrans;
							}else{
								parent = m_Slots[i].transform;
							}
							visualization.transform.position = Player.Instance.transform.position + Vector3.up;
							visualization.transform.SetParent(m_Slots[i].transform, true);
							visualization.transform.Rotate(Vector3.up * UnityEngine.Random.Range(0.0f, 360.0f), Space.World);
							m_Slots[i].AddVisualItem(visualization, 1.0f, Player.Instance.Inventory.Backpack.transform, parent);
						}

						SpawnFXAtSlot(m_Slots[i], CookingFX.Steam);
						SetSlotAudio(m_Slots[i], GetAudioClip(recipe.GetVessel()));
						m_Slots[i].ContinueCrafting(recipe);
					}else{
						// An unknown recipe name is logged, and the slot is left without visuals
						// or a running recipe.
						Debug.LogError("Unable to find a recipe '" + m_Slots[i].GetLoadedRecipeName() + "'");
						continue;
					}
				}
			}

			//Fix stove after loading:
			m_Stove.RefreshVisuals();
		}

		#endregion

		/// <summary>
		/// Decided by the unlocked list, not by the recipe's Locked flag, which is read only at
		/// Start.
		/// </summary>
		public bool IsRecipeLocked(CraftingRecipe recipe){
			return !m_UnlockedRecipes.Contains(recipe);
		}

		public void UnlockRecipe(CraftingRecipe recipe){
			// The duplicate check means unlocking twice, or loading a name already unlocked,
			// leaves a single entry.
			if(!m_UnlockedRecipes.Contains(recipe)){
				m_UnlockedRecipes.Add(recipe);
			}
		}

		public void UnlockRecipe(string sRecipeName){
			// Unlocks every recipe whose name matches exactly; an unknown name does nothing.
			foreach(CraftingRecipe recipe in this.m_Recipes){
				if(recipe.name == sRecipeName){
					UnlockRecipe(recipe);
				}
			}
		}

		void SortRecipes(){
			// Bubble sort by localized display name, using the culture-sensitive string.CompareTo;
			// passes repeat until one makes no swap. A list of zero or one recipe finishes after a
			// single pass.
			bool isSorted = false;
			while(!isSorted){
				isSorted = true;

				for(int i = 0; i < m_Recipes.Count - 1; i++){
					//Check if should switch:
					if(LocalizedTexts.Get(m_Recipes[i + 1].name).CompareTo(LocalizedTexts.Get(m_Recipes[i].name)) < 0){
						CookingRecipe tempRecipe = m_Recipes[i];
						m_Recipes[i] = m_Recipes[i + 1];
						m_Recipes[i + 1] = tempRecipe;

						isSorted = false;
					}
				}
			}
		}

		public void Cheat_UnlockAllRecipes(){
			// Adds every recipe found at Start to the unlocked list.
			foreach(CraftingRecipe cr in m_Recipes){
				UnlockRecipe(cr);
			}
		}

		public void PlaySound_AddWater(){
			Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_AddWaterClips[UnityEngine.Random.Range(0, m_AddWaterClips.Length)]);
		}

		public void PlaySound_AddFirewood(){
			Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_AddFirewoodClips[UnityEngine.Random.Range(0, m_AddFirewoodClips.Length)]);
		}

        public int GetSlotCount()
        {
            // Returns the base class's SlotCount, the same value that sized m_SlotFXs in Awake.
            return SlotCount;
        }
    }
}
