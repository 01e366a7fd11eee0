/*
 * Tracks a building part as a list of child pieces, each with a flag for whether it is in place,
 * and switches the part between one whole mesh and its loose pieces. Start collects the pieces
 * under each requirement's Parent, records their colours, attaches a BuildingElement to each,
 * shuffles the list and runs a repair in setup mode. Damage paths (fire, artificial destroy) clear
 * flags and hide or grey pieces, while repair paths (RepairSingleOne, save restore, RepairAll) set
 * flags and bring pieces back. Each path ends in CheckRepairState, which flips Repaired from the
 * broken count and, outside setup, asks the parent BuildingManager to recheck. Requirement
 * amounts, recipes and save strings are all derived from the flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class BuildingRepairElement : MonoBehaviour
{
    /// <summary>
    /// Starts true, so the setup check in Start with zero broken pieces changes nothing; the first
    /// broken count flips it to false through OnDamaged.
    /// </summary>
    public bool Repaired { get; private set; } = true;

    /// <summary>
    /// Set to this object in Start; its MeshRenderer is the whole, unbroken mesh that damage turns
    /// off and SetAmountInReq inspects.
    /// </summary>
    GameObject _completeElement;
    /// <summary>
    /// Each entry's Parent holds the piece transforms for one item; Amount is written by
    /// SetAmountInReq, and Divider is how many pieces one item covers, with 0 or less acting as 1
    /// in every path.
    /// </summary>
    public Requiment[] Requiments;
    public Transform m_tPivotOverride;
    /// <summary>
    /// Found lazily by BuildingManagerSetup and registered once; it stays null when
    /// _skipBuildingManager is set.
    /// </summary>
    BuildingManager _buildingManager;
    [SerializeField]
    bool _skipBuildingManager;


    [SerializeField] [Header("VFX")]
    private GameObject _repairFXGameObject;
    private ParticleSystem _repairFXParticle;

    public bool m_bRandomizeElementsAnimation = true;
    /// <summary>
    /// Filled in the same order as _elementsState and shuffled with it, one entry per piece, so an
    /// index maps to that piece's colour.
    /// </summary>
    private List<Color> ElementsColor { get; set; } = new List<Color>();
    /// <summary>
    /// One (piece, in place) pair per child of every requirement Parent, in shuffled order; the
    /// flag, not the piece's active state, is what counts as repaired.
    /// </summary>
    private List<(GameObject, bool)> _elementsState = new List<(GameObject, bool)>();
    /// <summary>
    /// Renderers of the whole mesh, hidden on damage and shown on repair by EnableMeshRenderer.
    /// </summary>
    private List<MeshRenderer> _meshRenderers { get; set; } = new List<MeshRenderer>();

   

    /// <summary>
    /// Updated only as a side effect of CheckNumberToRepair; it is also true when the list is
    /// empty, since 0 broken equals 0 pieces.
    /// </summary>
    public bool CompletelyDestroyed { get; private set; }

    public bool AlwaysFromAbove = false;
    /// <summary>
    /// Given to each BuildingElement and used by RepairTimeOffset to choose which side the repair
    /// effect appears on.
    /// </summary>
    private Transform _goodPivot { get; set; }
    [SerializeField]
    private Vector3 _customPivotForParticles;

    [SerializeField]
    private bool _disableMultipleElementsWhenDone = true;

    [TextArea(3, 40)]
    [SerializeField]
    private string _debug;

    [Serializable]
    public struct Requiment
    {
        public ItemData Item;
        public Transform Parent;
        public int Amount { get; set; }
        public int Divider;

        public Requiment(ItemData itemData, int amount, Transform t, int divider)
        {
            Item = itemData;
            Amount = amount;
            Parent = t;
            Divider = divider;
        }
    }
    /// <summary>
    /// The order matters: the pivot must be known before BuildingElements are made so each one gets
    /// it, and the colours must be recorded before the shuffle and before the setup repair hides
    /// the pieces.
    /// </summary>
    private void Start()
    {
        BuildingManagerSetup();
        RefreshRenderers();
        if (m_tPivotOverride) {
            _goodPivot = m_tPivotOverride;
        } else {
            // Without an override, the pivot is looked up by name among this object's siblings; if
            // none is found, the BuildingElements keep their own Pivot.
            _goodPivot = transform.parent.Find("GoodPivot");

        }
        _completeElement = gameObject;
        foreach (Requiment req in Requiments)
        {
            foreach (Transform t in req.Parent)
            {
                _elementsState.Add((t.gameObject, true));

                Renderer r = t.GetComponent<Renderer>();
                // Pieces without a Renderer still get a default colour entry so that the indices
                // stay aligned with _elementsState.
                ElementsColor.Add(r ? r.material.color : default(Color));

                // OnDestroy removes these added components again.
                var be = t.gameObject.AddComponent<BuildingElement>();
                be.BuildingRepairElement = this;

                if (_goodPivot) {
                    be.Pivot = _goodPivot;
                }
            }
        }

        SetRepairFX();
        
        // Shuffled after the colours are recorded, with ElementsColor reordered the same way so
        // both still line up by index.
        var order = Enumerable.Range(0, _elementsState.Count).OrderBy(x => Guid.NewGuid()).ToList();
        _elementsState = order.Select(k => _elementsState[k]).ToList();
        ElementsColor = order.Select(k => ElementsColor[k]).ToList();

        // Setup mode shows the whole mesh and may hide the pieces, but skips the effect and the
        // BuildingManager.
        OnRepaired(true);
    }

    public void RefreshRenderers()
    {
        _meshRenderers.Clear();
        MeshRenderer r = GetComponent<MeshRenderer>();
        if (r)
        {
            _meshRenderers.Add(r);
        }

        _meshRenderers.AddRange(GetComponentsInChildren<MeshRenderer>());
    }

    /// <summary>
    /// Stores the caller's list itself rather than a copy, so later changes the caller makes to it
    /// are seen here.
    /// </summary>
    public void SetRenderers(List<MeshRenderer> meshRenderers)
    {
        _meshRenderers = meshRenderers;
    }

    /// <summary>
    /// Turns the broken count into a state change: zero broken runs OnRepaired once on the
    /// transition, and any broken count runs OnDamaged once. Repaired is set before OnRepaired
    /// because OnRepaired ends in another call here; with the flag already true, that nested call
    /// changes nothing.
    /// </summary>
    private void CheckRepairState(int elementsToRepair, bool setup = false)
    {
        if (elementsToRepair == 0)
        {
            if (!Repaired)
            {
                Repaired = true;
                OnRepaired(setup);
            }
        }
        else
        {
            if (Repaired)
            {
                OnDamaged();
                Repaired = false;
            }
        }

        if (!setup)
        {
            // The lookup is retried here in case no manager was found at Start.
            BuildingManagerSetup();
            if (_skipBuildingManager)
            {
                return;
            }

            _buildingManager.CheckRepairState();
        }
    }

    /// <summary>
    /// Counts the false flags; for example, 3 of 10 broken returns 3 and leaves CompletelyDestroyed
    /// false.
    /// </summary>
    public int CheckNumberToRepair()
    {
        int brokenCount = 0;
        foreach ((GameObject, bool) tuple in _elementsState)
        {
            if (tuple.Item2 == false)
            {
                brokenCount++;
            }
        }

        CompletelyDestroyed = brokenCount == _elementsState.Count;
        return brokenCount;
    }

    /// <summary>
    /// Gives the fraction of pieces in place, so 7 of 10 gives 0.7; an empty list gives 0/0, which
    /// is NaN in float arithmetic.
    /// </summary>
    public float CheckProgress()
    {
        int repairedCount = 0;
        foreach ((GameObject, bool) tuple in _elementsState)
        {
            if (tuple.Item2 == true)
            {
                repairedCount++;
            }
        }

        return (float)repairedCount / (float)_elementsState.Count;
    }

    /// <summary>
    /// Builds one recipe entry per item, counting the items needed for the missing pieces. For
    /// example, 5 missing pieces with Divider 2 gives ceil(5/2) = 3. If an earlier requirement
    /// already put 2 for the same item, the count reaches 7 and is rewritten as 2 + ceil(5/2) = 5.
    /// </summary>
    public List<BuildingRecipie.Recipe> GetBuildingRec()
    {
        List<BuildingRecipie.Recipe> recipeData = new List<BuildingRecipie.Recipe>();
        foreach (Requiment req in Requiments)
        {
            int startIndex = recipeData.FindIndex(x => x.ItemData == req.Item);
            // This item's total from earlier requirements, which is kept out of this requirement's
            // division.
            int before = startIndex != -1 ? recipeData[startIndex].number : 0;
            foreach (Transform t in req.Parent)
            {
                // Find yields a default tuple whose flag is false for an untracked child, so such
                // a child counts as missing.
                if (!_elementsState.Find(x => x.Item1 == t.gameObject).Item2)
                {
                    int index = recipeData.FindIndex(x => x.ItemData == req.Item);
                    if (index != -1)
                    {
                        BuildingRecipie.Recipe recipe = recipeData[index];
                        recipe.number++;
                        recipeData[index] = recipe;
                    }
                    else
                    {
                        recipeData.Add(new BuildingRecipie.Recipe
                            {ItemData = req.Item, number = 1});
                    }

                }
            }

            // Requirements sharing one item reuse the same entry, so only this requirement's
            // share of the count is divided.
            var recipeIndex = recipeData.FindIndex(x => x.ItemData == req.Item);
            if (recipeIndex != -1)
            {
                BuildingRecipie.Recipe recipe = recipeData[recipeIndex];
                if (req.Divider > 0)
                {
                    recipe.number = before + Mathf.CeilToInt((float)(recipe.number - before) / (float)req.Divider);
                }
                recipeData[recipeIndex] = recipe;
            }
        }

        return recipeData;
    }

    /// <summary>
    /// Moves the object back to layer 0, reversing OnDamaged's move to the Item layer.
    /// </summary>
    private void OnRepaired(bool setup = false)
    {
        RepairTimeOffset(setup);
        gameObject.layer = 0;
    }

    /// <summary>
    /// Hides the whole mesh and shows every piece, then RefreshChildrenBasedOnState hides the
    /// broken ones again, leaving the in-place pieces visible.
    /// </summary>
    private void OnDamaged()
    {
        gameObject.layer = LayerMask.NameToLayer("Item");
        EnableMeshRenderer(false);
        OffOnAllChildren(true);
        RefreshChildrenBasedOnState();
    }

    /// <summary>
    /// For each requirement, counts the pieces still in place under its Parent and divides by
    /// Divider, rounding up; 7 in place with Divider 3 gives 3. The results have no Parent and
    /// Divider 0, and they match Requiments by index.
    /// </summary>
    public Requiment[] CalculateAmountElementsForDestroy()
    {
        int amount = Requiments.Length;
        Requiment[] elementsToDestroy = new Requiment[amount];

        for (int i = 0; i < amount; i++)
        {
            int count = 0;
            foreach ((GameObject, bool) tuple in _elementsState)
            {
                if (tuple.Item1.transform.parent == Requiments[i].Parent) {
                    if(tuple.Item2 == true)
                    {
                        count++;
                    }
                }
            }

            var divider = Requiments[i].Divider > 0 ? Requiments[i].Divider : 1;
            float requiredAmount = (float) count / divider;
            requiredAmount = Mathf.CeilToInt(requiredAmount);
            var it = new Requiment(Requiments[i].Item, (int) requiredAmount, null, 0);
            elementsToDestroy[i] = it;
        }

        return elementsToDestroy;
    }

    /// <summary>
    /// Pieces are matched by their current parent transform, and the method returns at the first
    /// broken one.
    /// </summary>
    public bool IsAnyDestroyedByReq(Requiment req)
    {
        bool any = false;
        foreach ((GameObject, bool) tuple in _elementsState)
        {
            if (tuple.Item1.transform.parent == req.Parent) {
                if(tuple.Item2 == false)
                {
                    return true;
                }
            }
        }

        return any;
    }

    /// <summary>
    /// Takes one of the item from the player's backpack, picks the first requirement whose item
    /// name matches, then repairs up to Divider broken pieces of it. With Divider 3 and 2 broken
    /// pieces, both are repaired and the third pass stops because none are left.
    /// </summary>
    public void RepairSingleOne(ItemData itemData)
    {
        Player.Instance.Inventory.FindAndDestroyItemInBackpack(itemData, out bool _);

        Requiment req = new Requiment();
        foreach (Requiment r in Requiments)
        {
            if (r.Item.Name == itemData.Name)
            {
                req = r;
                break;
            }
        }

        int divider = req.Divider > 0 ? req.Divider : 1;

        for (int i = 0; i < divider; i++)
        {
            // The broken list is rebuilt on every pass because the previous pass flagged one piece
            // as repaired.
            List<Transform> childMatching = new List<Transform>();
            foreach (Transform child in req.Parent)
            {
                if (!_elementsState.Find(x => x.Item1 == child.gameObject).Item2)
                {
                    childMatching.Add(child);
                }
            }

            if (childMatching.Count == 0)
            {
                break;
            }

            if (m_bRandomizeElementsAnimation)
            {
                int id = Random.Range(0, childMatching.Count);
                ActivateRepairAnimationForElement(childMatching[id].gameObject);
            }
            else
            {
                ActivateRepairAnimationForElement(childMatching[0].gameObject);
            }
        }

        // The state is settled once after all passes, so Repaired flips at most once per item.
        CheckRepairState(CheckNumberToRepair());
    }

    /// <summary>
    /// Each call removes one piece while the broken count is below the piece count minus 11. With
    /// 20 pieces, calls remove one piece each until 9 are broken; the next call greys all pieces
    /// and flags them broken, and later calls change nothing.
    /// </summary>
    public void DestroySingleOneWithFire()
    {
        int number = CheckNumberToRepair();
        if (number < _elementsState.Count - 11)
        {
            // The first intact piece in list order is the next one lost.
            int next = _elementsState.FindIndex(x => x.Item2);
            var tuple = _elementsState[next];
            tuple.Item1.SetActive(false);
            tuple.Item2 = false;
            _elementsState[next] = tuple;
            // Hiding the whole mesh lets the remaining pieces show instead.
            _completeElement.GetComponent<MeshRenderer>().enabled = false;
            SetAmountInReq();
        }
        else if (number != _elementsState.Count)
        {
            // The greyed pieces stay active while flagged broken. Their colour no longer matches
            // ElementsColor, so on a Flameable object RefreshChildrenBasedOnState leaves them
            // visible.
            for (int j = 0; j < _elementsState.Count; j++)
            {
                var color = new Color(0.4f, 0.4f, 0.4f);
                _elementsState[j].Item1.GetComponent<Renderer>().material.color = color;
                var tuple = _elementsState[j];
                tuple.Item2 = false;
                _elementsState[j] = tuple;
            }
            SetAmountInReq();
        }

        CheckRepairState(CheckNumberToRepair());
    }

    public bool IsDamaged()
    {
        foreach ((GameObject element, bool state) tuple in _elementsState)
        {
            if (tuple.state == false)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Flags the piece in place, turns it on, restores its recorded colour and starts its animation
    /// with no delay. The piece must be in _elementsState, because FindIndex returns -1 otherwise.
    /// </summary>
    public void ActivateRepairAnimationForElement(GameObject g, bool skipAnimation = false)
    {
        // The tuple is a value copy, so it is changed and then written back into the list.
        var tuple = _elementsState[_elementsState.FindIndex(x => x.Item1 == g)];
        tuple.Item2 = true;
        _elementsState[_elementsState.FindIndex(x => x.Item1 == g)] = tuple;
        g.SetActive(true);

        SetCorrectColorToElementRenderer(g);

        BuildingElement repairElement = g.GetComponent<BuildingElement>();
        repairElement.StartAnimationWithDelay(0f, skipAnimation);
    }

    /// <summary>
    /// Reapplies the colour stored at the piece's index in ElementsColor, which relies on both
    /// lists sharing the same order.
    /// </summary>
    void SetCorrectColorToElementRenderer(GameObject g)
    {
        Renderer rend = g.GetComponent<Renderer>();
        if (rend)
        {
            int index = _elementsState.FindIndex(x => x.Item1 == g);
            if (index != -1)
            {
                Color savedColor = ElementsColor[index];
                Material m = rend.material;
                m.color = savedColor;

                rend.material = m;
            }
        }
    }

    /// <summary>
    /// Shows the whole mesh; outside setup, it also places the repair effect at this object plus
    /// the custom offset, shifts it 0.4 units toward the player's side of the pivot, and plays it.
    /// Setup skips this block, so neither the player nor the pivot is needed at Start.
    /// </summary>
    private void RepairTimeOffset(bool setup = false)
    {
        EnableMeshRenderer(true);

        if (!setup)
        {
            var facingMe = _goodPivot.TransformDirection(Vector3.forward);
            Vector3 dir = Player.Instance.transform.position - transform.position;
            float offset = 0.4f;
            _repairFXGameObject.transform.position = transform.position;
            _repairFXGameObject.transform.localPosition += this._customPivotForParticles;
            // A negative dot means the player is on the side opposite the pivot's forward axis, so
            // the effect is moved 0.4 units back toward them.
            if (Vector3.Dot(facingMe, dir) < 0f)
            {
                _repairFXGameObject.transform.position -= _goodPivot.forward * offset;
            }
            else
            {
                _repairFXGameObject.transform.position += _goodPivot.forward * offset;
            }

            if (_repairFXParticle)
            {
                // The AudioSource is read from the effect object and plays only when a
                // ParticleSystem was found.
                _repairFXGameObject.GetComponent<AudioSource>().Play();
                _repairFXParticle.Play();
            }
        }

        if (_disableMultipleElementsWhenDone)
        {
            OffOnAllChildren(false);
        }

        //Check if it is door
        Door door = GetComponent<Door>();
        if (door)
        {
            door.RepairDoor();
        }

        // Passes setup through so that the Start path stays local.
        CheckRepairState(CheckNumberToRepair(), setup);
    }

    /// <summary>
    /// Drops entries whose piece has been destroyed before toggling, so the loop never touches a
    /// destroyed object.
    /// </summary>
    void OffOnAllChildren(bool b)
    {
        _elementsState.RemoveAll(x => x.Item1 == null);
        foreach ((GameObject, bool) tuple in _elementsState)
        {
            tuple.Item1.SetActive(b);
        }
    }

    /// <summary>
    /// Hides the broken pieces. On a Flameable object, a broken piece is hidden only while its
    /// colour still equals its recorded colour, so pieces greyed by fire stay visible.
    /// </summary>
    void RefreshChildrenBasedOnState()
    {
        int i = 0;
        Flameable flameable = GetComponent<Flameable>();
        foreach ((GameObject, bool) tuple in _elementsState)
        {
            bool state = tuple.Item2;
            if (state == false)
            {
                if (flameable)
                {
                    if (ElementsColor[i].Equals(tuple.Item1.GetComponent<MeshRenderer>().material.color))
                    {
                        tuple.Item1.SetActive(state);
                    }
                }
                else
                {
                    tuple.Item1.SetActive(state);
                }
            }

            i++;
        }
    }

    /// <summary>
    /// Without an assigned effect, looks for the first of two named siblings; the ParticleSystem is
    /// then taken from whichever object is found.
    /// </summary>
    void SetRepairFX()
    {
        if (_repairFXGameObject == null)
        {
            Transform fxTransform = base.transform.parent.Find("RepairFinishedFX_BarnWall");
            if (fxTransform)
                this._repairFXGameObject = fxTransform.gameObject;
            else {
                fxTransform = this.transform.parent.Find("RepairFinishedFX_BarnRoof");
                if (fxTransform)
                    this._repairFXGameObject = fxTransform.gameObject;
            }
        }

        if (this._repairFXGameObject)
            this._repairFXParticle = this._repairFXGameObject.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Writes one itemname_count pair per requirement, joined by '&amp;', where count is the number
    /// of pieces in place under that Parent; two requirements give, for example, A_4&amp;B_2 once
    /// the trailing '&amp;' is removed.
    /// </summary>
    public string GetInfoToSave()
    {
        string save = null;
        foreach (Requiment req in Requiments)
        {
            int count = 0;
           foreach ((GameObject, bool) tuple in _elementsState)
            {
                if (tuple.Item1.transform.parent.Equals(req.Parent))
                {
                    if (tuple.Item2)
                    {
                        count++;
                    }
                }
            }

            save += req.Item.name + "_" + count + "&";
        }

        save = save.Remove(save.Length - 1);
        return save;
    }

    public void SetByString(string setter)
    {
        StartCoroutine(SetByStringDelay(setter));
    }

    IEnumerator SetByStringDelay(string setter)
    {
        // Waits five frames before reading _elementsState, which Start fills.
        for (int i = 0; i < 5; i++)
        {
            yield return 0;
        }

        // For each pair, finds the requirement for the item, then repairs count pieces, each time
        // the first broken child in order, without animation; A_3 repairs the first three broken
        // children under A's Parent.
        foreach (string s11 in setter.Split('&'))
        {
            string[] divide = s11.Split('_');
            ItemData itemData = SaveFileManager.Instance.GetItemDataByString(divide[0]);

            int amount = Utils.StringToInt(divide[1]);

            Requiment requiment = new Requiment();
            for (int i = 0; i < Requiments.Length; i++)
            {
                if (Requiments[i].Item == itemData)
                {
                    requiment = Requiments[i];
                    break;
                }
            }

            for (int i = 0; i < amount; i++)
            {
                for (int j = 0; j < requiment.Parent.childCount; j++)
                {
                    GameObject go = requiment.Parent.GetChild(j).gameObject;
                    if (!_elementsState.Find(x => x.Item1 == go).Item2)
                    {
                        ActivateRepairAnimationForElement(go, true);
                        break;
                    }
                }
            }
        }

        CheckRepairState(CheckNumberToRepair());
    }


    /// <summary>
    /// While the whole mesh is visible, every Amount is 0; otherwise Amount is the number of
    /// inactive children under each Parent, so 4 of 10 hidden gives 4. This counts active state,
    /// not flags.
    /// </summary>
    public void SetAmountInReq()
    {
        bool againstWall = _completeElement && _completeElement.GetComponent<MeshRenderer>() &&
                           _completeElement.GetComponent<MeshRenderer>().enabled;

        for (int i = 0; i < Requiments.Length; i++)
        {
            if (againstWall)
            {
                Requiments[i].Amount = 0;
                continue;
            }

            int count = 0;
            foreach (Transform t in Requiments[i].Parent)
            {
                if (!t.gameObject.activeSelf)
                {
                    count++;
                }
            }

            Requiments[i].Amount = count;
        }
    }

    private void EnableMeshRenderer(bool b)
    {
        foreach (MeshRenderer m in _meshRenderers)
        {
            m.enabled = b;
        }
    }

    public void RefreshElements()
    {
        _elementsState.RemoveAll(x => x.Item1 == null);
    }

    /// <summary>
    /// Reads Requiments[0], so at least one requirement is needed.
    /// </summary>
    void UpdateDebug()
    {
        _debug = null;
        _debug = "req[0].amount: " + Requiments[0].Amount +"\n";
        foreach ((GameObject, bool) tuple in _elementsState)
        {
            _debug += tuple.Item1.name + "  " + tuple.Item2 + "\n";
        }
    }

    /// <summary>
    /// Flags every piece in place, turns each one off and restores its colour, so the whole mesh
    /// takes over when CheckRepairState runs OnRepaired.
    /// </summary>
    public void RepairAll(bool setup = false)
    {
        for (int i = 0; i < _elementsState.Count; i++)
        {
            var tuple = _elementsState[i];
            tuple.Item2 = true;
            _elementsState[i] = tuple;
            
            var go = _elementsState[i].Item1;
            go.SetActive(false);
            SetCorrectColorToElementRenderer(go);
        }

        SetAmountInReq();
        CheckRepairState(CheckNumberToRepair(), setup);
    }

    /// <summary>
    /// Activates every requirement Parent, then hides and flags pieces from the start of the list
    /// until 11 remain; those remaining are shown grey, and every flag is set false. With 20
    /// pieces, indices 0 to 8 are hidden and 9 to 19 stay grey. The loop exits only once the flag
    /// is false, so it returns false.
    /// </summary>
    public bool ArtificialBuildingDestroy()
    {
        bool expreesion = true;
        int i = 0;
        foreach (Requiment req in Requiments)
        {
            req.Parent.gameObject.SetActive(true);
        }

        while (expreesion)
        {
            if (i < _elementsState.Count - 11)
            {
                var tuple = _elementsState[i];
                tuple.Item2 = false;
                _elementsState[i] = tuple;
                _elementsState[i].Item1.SetActive(false);

                _completeElement.GetComponent<MeshRenderer>().enabled = false;
                i++;
            }
            else
            {
                for (int j = i; j < _elementsState.Count; j++)
                {
                    var g = _elementsState[j].Item1;
                    g.SetActive(true);
                    var rend = g.GetComponent<Renderer>();
                    var color = new Color(0.5f, 0.5f, 0.5f);
                    rend.material.color = color;
                }
                for (int j = 0; j < _elementsState.Count; j++)
                {
                    var tuple = _elementsState[j];
                    tuple.Item2 = false;
                    _elementsState[j] = tuple;
                }
                
                expreesion = false;
            }
        }

        SetAmountInReq();
        CheckRepairState(CheckNumberToRepair());

        return expreesion;
    }

    /// <summary>
    /// Looks up a BuildingManager on this object or its parents and registers this element once;
    /// later calls do nothing after it is found.
    /// </summary>
    private void BuildingManagerSetup()
    {
        if (_skipBuildingManager)
        {
            return;
        }
        
        if (!_buildingManager)
        {
            _buildingManager = GetComponentInParent<BuildingManager>();
            if (_buildingManager)
            {
                _buildingManager.ConnectChildren(this);
            }
        }
    }

    /// <summary>
    /// Turns every piece off, flags all of them broken and hides the whole mesh; it returns false.
    /// </summary>
    public bool ArtificialBuidlingCompletelyDestroy()
    {
        OffOnAllChildren(false);
        for (int i = 0; i < _elementsState.Count; i++)
        {
            var tuple = _elementsState[i];
            tuple.Item2 = false;
            _elementsState[i] = tuple;
        }

        if (_completeElement)
        {
            MeshRenderer m = _completeElement.GetComponent<MeshRenderer>();
            if (m)
            {
                m.enabled = false;
            }
        }

        SetAmountInReq();
        CheckRepairState(CheckNumberToRepair());
        return false;
    }

    public void ArtificialDestroyCompleteWithDelay()
    {
        StartCoroutine(ArtificialDestDelay());
    }

    /// <summary>
    /// Waits three frames before the full destroy.
    /// </summary>
    IEnumerator ArtificialDestDelay()
    {
        yield return 0;
        yield return 0;
        yield return 0;
        ArtificialBuidlingCompletelyDestroy();
    }

    /// <summary>
    /// Removes the BuildingElement added to each piece in Start and destroys the repair effect
    /// object, which may be a sibling found by SetRepairFX.
    /// </summary>
    void OnDestroy()
    {
        foreach (Requiment req in Requiments)
        {
            foreach (Transform t in req.Parent)
            {
                var el = t.GetComponent<BuildingElement>();
                if (el)
                {
                    Destroy(el);
                }
            }
        }

        if (_repairFXGameObject)
        {
            Destroy(_repairFXGameObject);
        }
    }
}
