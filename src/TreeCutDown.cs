/*
 * Runs a choppable tree through a one-way state machine and saves and restores it. Chop removes
 * trunk pieces while Static; once all are gone MakeFallingTree releases _partOfTreeToFall, which
 * after two 0.2 s delays becomes Falling and gets a push. Update then moves to Falled when ground
 * rays hit terrain, to NoBranches once every branch is inactive, and to End once every
 * ConnectionTree reports Cut, freeing the main log as a physics object. GiveAdditionalInfoSave
 * writes 'state&info&rootActive', and ReadAdditionaInfoFromSave feeds it to SetTreeState, which
 * builds each state directly instead of replaying the transitions.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;

public class TreeCutDown : MonoBehaviour, ISaveObject
{
    [Header("Particles Prefabs")]
    [SerializeField] protected GameObject _woodChopParticlePrefab;

    [Header("")]
    [SerializeField] protected GameObject[] _piecesCutOff;
    /// <summary>
    /// All of these must become inactive before Falled gives way to NoBranches; their colliders are
    /// turned on when the trunk lands.
    /// </summary>
    [SerializeField] protected GameObject[] _branches;
    /// <summary>
    /// Awake reads indices 0 and 1, and _logsToFallOff and both save layouts are built for exactly
    /// two connections.
    /// </summary>
    [SerializeField] private GameObject[] _connections;
    [SerializeField] protected GameObject _mainLogTree;
    [SerializeField] private GameObject _root;
    [SerializeField] private AudioSource _audioSource;
    /// <summary>
    /// Origins of the downward rays in IsTreeOnGround; every one must hit terrain for the fall to
    /// count as landed.
    /// </summary>
    [SerializeField] private Transform[] _rayPos;
    /// <summary>
    /// Its position is the trunk centre that ClosestPiece compares the player's facing against.
    /// </summary>
    [SerializeField] protected Transform _parentPieces;
    /// <summary>
    /// The trunk that falls: moved under DynamicsHolder when the fall starts, made non-kinematic,
    /// and destroyed at End once the main log is freed.
    /// </summary>
    [SerializeField] protected Rigidbody _partOfTreeToFall;

    [Header("Complete Tree setup")]
    [SerializeField] protected GameObject _completeTree;

    /// <summary>
    /// Filled in Awake from each connection's PartToFallOff; slot i belongs to _connections[i], and
    /// a null slot means that log no longer exists.
    /// </summary>
    private GameObject[] _logsToFallOff = new GameObject[2];

    private GrowingPlantObject _growingPlant;

    //When other pieces sliding
    [SerializeField] private bool _isCustomAddForcePosition;
    /// <summary>
    /// Scaled by 6 in StartFalling to give the offset where the push is applied when
    /// _isCustomAddForcePosition is set, instead of 6 units straight up.
    /// </summary>
    [SerializeField] private Vector3 _customAddForcePosition;

    //ground
    private const int _terrain = 1 << 11;

    //Drags
    public const float AngularDragLog = 20f;
    /// <summary>
    /// Set by FalledDrag so the fallen trunk settles instead of rolling on.
    /// </summary>
    private const float _angularDragTree = 30f;

    /// <summary>
    /// Counts down in IsTreeOnGround; starting at 0 makes the first check run on the first Falling
    /// frame, then one every 0.5 s.
    /// </summary>
    private float _timeLeftCheckIsOnGround;

    //others
    [SerializeField] protected List<MeshRenderer> _meshRenderersToTurnOffObjectIsComplete = new List<MeshRenderer>(); 
    /// <summary>
    /// Horizontal player-to-tree direction of the first chop that left pieces standing;
    /// Vector3.zero means unset, and StartFalling then falls back to transform.forward.
    /// </summary>
    protected Vector3 _firstHitDirection = Vector3.zero;

    //block scything
    protected bool _blockShovelling;

    /// <summary>
    /// When false the tree was spawned at runtime, so Start moves it under DynamicsHolder and
    /// resets its local scale.
    /// </summary>
    [SerializeField] protected bool _fromScene; 

    #region Properties
    public GameObject WoodChopParticlePrefab => _woodChopParticlePrefab; 
    public Rigidbody PartToFallRigidbody => _partOfTreeToFall;
    public GrowingPlantObject SetGrowingPlant { set => _growingPlant = value; }
    public GrowingPlantObject GrowingPlant => _growingPlant;
    /// <summary>
    /// True from the first Falling frame until the trunk lands.
    /// </summary>
    public bool GetBlockShovelling => _blockShovelling;

    //save
    public int SaveID { get; set; }
    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    //GetState
    public StateOfTree TreeState { get; protected set; } //TO BE SAVED
    
    /// <summary>
    /// Save strings store the integer value (Static = 0 up to End = 4), so reordering members
    /// changes what existing saves load as.
    /// </summary>
    public enum StateOfTree
    {
        Static,
        Falling,
        Falled,
        NoBranches, //cuting off branches 
        End// gives mainLog
    }
    #endregion

    #region REGION Setups
    /// <summary>
    /// Needs at least two connections with PartToFallOff set; runs before Start, so IDs and the
    /// complete-tree view are set before Start wires up the connections.
    /// </summary>
    protected virtual void Awake()
    {
        _logsToFallOff[0] = _connections[0].GetComponent<ConnectionTree>().PartToFallOff;
        _logsToFallOff[1] = _connections[1].GetComponent<ConnectionTree>().PartToFallOff;

        // Numbers the two side logs 0 and 1 and the main log 2, the IDs GetWoodWorkItemByID looks
        // up.
        SetTreeCutDownInWoodWorkItem();


        // startSetup forces the complete tree and the listed renderers into matching states even
        // if the active flag already looks right.
        RefreshCompleteMode(true);

    }
    protected virtual void Start()
    {
        foreach (GameObject connection in _connections)
        {
            ConnectionTree con = connection.GetComponent<ConnectionTree>();
            con.TreeCutDown = this;
        }

        // Asks SaveFileManager for this object's save ID.
        SendRequestID();

        if (!_fromScene)
        {
            transform.SetParent(DynamicsHolder.Instance.transform, true);
            // SetParent with worldPositionStays true adjusts local scale to keep world scale, so
            // it is set back to one relative to DynamicsHolder.
            transform.localScale = Vector3.one;
        }


    }

    #endregion
    #region REGION Updates
    protected virtual void Update()
    {
        switch (TreeState)
        {
            case StateOfTree.Falling:

                // Kept true on every frame of the fall and cleared on landing.
                _blockShovelling = true;

                // Returns true at most once per 0.5 s, and only when every ground ray hits
                // terrain.
                if (IsTreeOnGround())
                {
                    TreeState = StateOfTree.Falled;
                    // FalledDrag runs 0.6 s later, giving the trunk time to settle before its drag
                    // rises and its collider is swapped for the log colliders.
                    Invoke("FalledDrag", 0.6f);
                    TurnOnAllBranchesCollision();
                    _blockShovelling = false;

                    // Fires once, since the state leaves Falling in the same step.
                    QuestManager.Instance.OnQuestEvent(Quest.Event.TreeCut);
                }
                break;
            case StateOfTree.Falled:

                // An empty _branches array counts as all disabled, so such a tree passes straight
                // to NoBranches.
                bool alldisable = true;

                foreach (var branch in _branches)
                {
                    if (branch.activeSelf)
                    {
                        alldisable = false;
                        break;
                    }
                }

                if (alldisable)
                {
                    TreeState = StateOfTree.NoBranches;

                    // Turns on each connection's collider and calls ChangeMaterial; SetTreeState
                    // repeats these steps when loading NoBranches.
                    foreach (GameObject connection in _connections)
                    {
                        connection.GetComponent<Collider>().enabled = true;
                        connection.GetComponent<ConnectionTree>().ChangeMaterial();
                    }
                }

                break;
            case StateOfTree.NoBranches:

                bool allchoped = true;

                foreach (GameObject connection in _connections)
                {
                    // One uncut connection keeps the tree in NoBranches.
                    if (!connection.GetComponent<ConnectionTree>().Cut)
                        allchoped = false;
                }

                if (allchoped)
                {
                    TreeState = StateOfTree.End;

                    // Gives the main log a fresh Rigidbody with mass 250, drag 0.5 and angular
                    // drag 20.
                    SetRigidBodyPartCutDown(_mainLogTree.gameObject.AddComponent<Rigidbody>());

                    _mainLogTree.transform.SetParent(DynamicsHolder.Instance.transform, true);
                    _mainLogTree.SetLayer(10, true);


                    var towable = _mainLogTree.GetComponent<Towable>();
                    if (towable != null)
                        towable.enabled = true;

                    var woodworkItem = _mainLogTree.GetComponent<WoodworkItem>();
                    if (woodworkItem != null)
                        woodworkItem.enabled = true;

                    // The trunk object is dropped once the main log is free; Destroy takes effect
                    // at the end of the frame.
                    Destroy(_partOfTreeToFall.gameObject);
                }
                break;
            case StateOfTree.End:
                break;
        }
    }


    /// <summary>
    /// Builds a saved state directly from additionalInfo, whose layout depends on the state and
    /// mirrors what GiveAdditionalInfoSave writes for it. TreeState is set first, so every case
    /// below already sees the new value; a malformed or short string throws from parsing or array
    /// indexing.
    /// </summary>
    public virtual void SetTreeState(StateOfTree stateOfTree, string additionalInfo)
    {
        TreeState = stateOfTree;

        switch (TreeState)
        {
            case StateOfTree.Static:
                // Static info is the number of pieces already chopped; the first that many pieces
                // of _piecesCutOff are switched off, so only the count is restored.
                int number = int.Parse(additionalInfo);
                TurnOffNumberOfPieces(number);
                break;
            case StateOfTree.Falling:
                // A tree saved mid-fall has no extra info, so the fall restarts: sound,
                // EnableRigidBody and StartFalling run again, and with _firstHitDirection unset
                // the push uses transform.forward.
                TurnOffAllPieces();
                MakeFallingTree();
                break;
            case StateOfTree.Falled:
                // Info is 'pos|rot|disabledBranchCount|'.
                MakeFalled(additionalInfo);
                break;
            case StateOfTree.NoBranches:
                // The first three NoBranches fields use the Falled layout, so MakeFalled reads
                // them from the same string.
                MakeFalled(additionalInfo);
                TurnOffAllBranches();

                foreach (GameObject connection in _connections)
                {
                    connection.GetComponent<Collider>().enabled = true;
                    connection.GetComponent<ConnectionTree>().ChangeMaterial();
                }

                // Layout: 0-2 trunk pos, rot and branch count; then for connection i, fields 3+4i
                // to 6+4i hold index, cut part count, log pos (or '_' or '-1') and log rot; then
                // axe and hand saw effects of log 0 at 11-12 and of log 1 at 13-14.
                string[] split = additionalInfo.Split(new char[] { '|' });
                // 5 and 9 are the log-position fields of connections 0 and 1; CheckStateChopOff
                // reads two fields before and one after each.
                CheckStateChopOff(5, split);
                CheckStateChopOff(9, split);

                // '_' marks a log that was not enabled or did not exist when saved, so its effects
                // are left unchanged.
                if (split[11] != "_")
                {
                    float axe = Utils.GetFloat(split[11]);
                    float handSaw = Utils.GetFloat(split[12]);
                    _logsToFallOff[0].GetComponent<WoodworkItem>().SetEffects(axe, handSaw);
                }

                if (split[13] != "_")
                {
                    float axe = Utils.GetFloat(split[13]);
                    float handSaw = Utils.GetFloat(split[14]);
                    _logsToFallOff[1].GetComponent<WoodworkItem>().SetEffects(axe, handSaw);
                }

                break;
            case StateOfTree.End:
                TurnOffAllPieces();
                TurnOffAllBranches();

                // Layout: for connection i, fields 3i to 3i+2 hold index, log pos (or '_') and log
                // rot; 6-7 main log pos and rot; 8-9 and 10-11 axe and hand saw effects of logs 0
                // and 1; 12-13 those of the main log; '_' marks an object that was gone.
                string[] splitEnd = additionalInfo.Split(new char[] { '|' });
                // 1 and 4 are the log-position fields of connections 0 and 1; ChopOff reads the
                // index just before and the rotation just after.
                ChopOff(1, splitEnd);
                ChopOff(4, splitEnd);

                // Rebuilds the freed main log like the End step in Update, but at its saved pose
                // and with kinematic off and gravity on set explicitly.
                if (splitEnd[6] != "_")
                {
                    _mainLogTree.transform.SetParent(DynamicsHolder.Instance.transform, true);
                    _mainLogTree.SetLayer(10, true);
                    _mainLogTree.transform.position = Utils.StringToVector3(splitEnd[6]);
                    _mainLogTree.transform.rotation = Quaternion.Euler(Utils.StringToVector3(splitEnd[7]));

                    Rigidbody rb = _mainLogTree.AddComponent<Rigidbody>();
                    rb.mass = 250f;
                    rb.drag = 0.5f;
                    rb.angularDrag = AngularDragLog;
                    rb.isKinematic = false;
                    rb.useGravity = true;

                    _mainLogTree.GetComponent<Collider>().enabled = true;

                    var towable = _mainLogTree.GetComponent<Towable>();
                    if (towable != null)
                        towable.enabled = true;

                    var woodworkItem = _mainLogTree.GetComponent<WoodworkItem>();
                    if (woodworkItem != null)
                        woodworkItem.enabled = true;
                }
                else
                {
                    // The main log was already gone when saved, so it is removed here as well.
                    Destroy(_mainLogTree);
                }

                if (splitEnd[8] != "_")
                {
                    WoodworkItem wwi = _logsToFallOff[0].GetComponent<WoodworkItem>();
                    float axe = Utils.GetFloat(splitEnd[8]);
                    float handSaw = Utils.GetFloat(splitEnd[9]);
                    wwi.SetEffects(axe, handSaw);
                }

                if (splitEnd[10] != "_")
                {
                    WoodworkItem wwi = _logsToFallOff[1].GetComponent<WoodworkItem>();
                    float axe = Utils.GetFloat(splitEnd[10]);
                    float handSaw = Utils.GetFloat(splitEnd[11]);
                    wwi.SetEffects(axe, handSaw);
                }

                if (splitEnd[12] != "_")
                {
                    WoodworkItem mainwwi = _mainLogTree.GetComponent<WoodworkItem>();
                    float axe = Utils.GetFloat(splitEnd[12]);
                    float handSaw = Utils.GetFloat(splitEnd[13]);
                    mainwwi.SetEffects(axe, handSaw);
                }

                // The standing collider and the trunk have no role once End is reached.
                GetComponent<Collider>().enabled = false;
                Destroy(_partOfTreeToFall.gameObject);
                break;
        }
    }

    /// <summary>
    /// Shows _completeTree only while Static with every piece still active, and hides the renderers
    /// it stands in for; in any other case it hides the complete tree and shows those renderers.
    /// Without startSetup nothing happens when _completeTree's active flag already matches.
    /// Example: Static with one of five pieces chopped hides the complete tree.
    /// </summary>
    public void RefreshCompleteMode(bool startSetup = false)
    {
        if (_completeTree == null)
            return;

        bool check = false;

        foreach (var item in _piecesCutOff)
        {
            if (!item.activeSelf)
            {
                check = true;
                break;
            }
        }

        if (TreeState == StateOfTree.Static && !check)
        {
            if (!_completeTree.activeSelf || startSetup)
            {
                _completeTree.SetActive(true);
                foreach (var cmp in _meshRenderersToTurnOffObjectIsComplete)
                {
                    cmp.enabled = false;
                }
            }

        }
        else
        {
            if (_completeTree.activeSelf || startSetup)
            {
                _completeTree.SetActive(false);
                foreach (var cmp in _meshRenderersToTurnOffObjectIsComplete)
                {
                    cmp.enabled = true;
                }
            }

        }
    }

    #endregion

    /// <summary>
    /// Restores one connection for End: split[index - 1] is the connection number and split[index]
    /// the log position. All parts of that connection are chopped, then the log is either destroyed
    /// ('_') or placed at its saved pose and made a free physics object with the same mass and
    /// drags as other cut logs.
    /// </summary>
    private void ChopOff(int index, string[] split)
    {
        //con index
        int conIndex = Utils.StringToInt(split[index - 1]);
        _connections[conIndex].GetComponent<ConnectionTree>().ChopAllPartsArtificial();

        if (split[index] == "_")
        {
            Destroy(_logsToFallOff[conIndex]);
        }
        else
        {

            if (_logsToFallOff[conIndex])
            {
                _logsToFallOff[conIndex].transform.position = Utils.StringToVector3(split[index]);
                _logsToFallOff[conIndex].transform.rotation = Quaternion.Euler(Utils.StringToVector3(split[index + 1]));
            }

            Rigidbody rb1 = _logsToFallOff[conIndex].GetComponent<Rigidbody>();

            rb1.mass = 250f;
            rb1.drag = 0.5f;
            rb1.angularDrag = AngularDragLog;
            rb1.isKinematic = false;
            rb1.useGravity = true;

            _logsToFallOff[conIndex].GetComponent<Collider>().enabled = true;

            var towable = _logsToFallOff[conIndex].GetComponent<Towable>();
            if (towable != null)
                towable.enabled = true;

            var woodworkItem = _logsToFallOff[conIndex].GetComponent<WoodworkItem>();
            if (woodworkItem != null)
                woodworkItem.enabled = true;
        }

    }

    /// <summary>
    /// Restores one connection for NoBranches from the four fields starting at index - 2:
    /// connection number, cut part count, log position, log rotation. '_' means the log was not yet
    /// enabled, so ChopPartArtificial gets the saved count; '-1' means the log had no object, so
    /// all parts are chopped and it is destroyed; otherwise all parts are chopped and the log is
    /// put back at its pose.
    /// </summary>
    private void CheckStateChopOff(int index, string[] split)
    {
        //ConnectionIndex
        int conIndex = Utils.StringToInt(split[index - 2]);
        ConnectionTree con1 = _connections[conIndex].GetComponent<ConnectionTree>();

        //PartIndex
        int partIndex = Utils.StringToInt(split[index - 1]);

        if (split[index] == "_")
        {
            con1.ChopPartArtificial(partIndex);
        }
        else if (split[index] == "-1")
        {
            con1.ChopAllPartsArtificial();
            Destroy(con1.PartToFallOff);
        }
        else
        {
            con1.ChopAllPartsArtificial();

            if (con1.PartToFallOff != null)
            {
                con1.PartToFallOff.transform.position = Utils.StringToVector3(split[index]);
                con1.PartToFallOff.transform.rotation = Quaternion.Euler(Utils.StringToVector3(split[index + 1]));
            }
        }
    }

    /// <summary>
    /// Puts the trunk straight into its fallen pose when loading: reparents it, turns off this
    /// collider, applies FalledDrag at once rather than after Update's 0.6 s wait, sets the saved
    /// pose, then switches off the first N branches. Reads fields 0-2 of additionalInfo.
    /// </summary>
    protected void MakeFalled(string additionalInfo)
    {
        TurnOffAllPieces();

        _partOfTreeToFall.gameObject.transform.SetParent(DynamicsHolder.Instance.transform, true); //parent
        GetComponent<Collider>().enabled = false; //mainLog collider turn off

        FalledDrag(); //setting rigidBody

        string[] split = additionalInfo.Split(new char[] { '|' });
        Vector3 pos = Utils.StringToVector3(split[0]);
        Vector3 rot = Utils.StringToVector3(split[1]);
        int branches = int.Parse(split[2], System.Globalization.NumberStyles.Integer);

        _partOfTreeToFall.transform.position = pos;
        _partOfTreeToFall.transform.rotation = Quaternion.Euler(rot);

        TurnOnAllBranchesCollision();
        TurnOffBranches(branches);
    }

    /// <summary>
    /// Writes the three leading fields MakeFalled reads, each ending in '|' so callers can append
    /// more. Vector3.ToString writes '(x, y, z)', with commas but no '|', so the split stays
    /// aligned.
    /// </summary>
    private string InfoFalled()
    {
        string pos = _partOfTreeToFall.transform.position.ToString() + "|";
        string rotation = _partOfTreeToFall.transform.rotation.eulerAngles.ToString() + "|";
        string branchesDisabled = GetNumberOfDisabledBranches().ToString() + "|";

        return pos + rotation + branchesDisabled;
    }

    /// <summary>
    /// Entry point for a blade hit; ignored in every state except Static, and the complete-tree
    /// view is refreshed after each try whether or not a piece came off.
    /// </summary>
    public void Chop(Vector3 posOfBlade)
    {
        switch (TreeState)
        {
            case StateOfTree.Static:
                ClosestPiece(posOfBlade);
                RefreshCompleteMode();
                break;
        }
    }

    public void ChangeMass(float f)
    {
        _partOfTreeToFall.mass = f;
    }

    /// <summary>
    /// While Falling, opposes only spin about the vertical axis: x and z are zeroed first, so the
    /// torque works against the y part alone. Example: angular velocity (0.4, 1.5, 0.2) gives an
    /// acceleration torque of (0, -1.5, 0), leaving the tipping motion alone.
    /// </summary>
    private void FixedUpdate()
    {
        if (TreeState == StateOfTree.Falling)
        {
            Vector3 vel = _partOfTreeToFall.angularVelocity;
            vel.x = 0f;
            vel.z = 0f;
            _partOfTreeToFall.AddTorque(-vel, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// IDs are 0 and 1 for the side logs and 2 for the main log, as set in
    /// SetTreeCutDownInWoodWorkItem; destroyed logs are skipped, and null is returned when nothing
    /// matches.
    /// </summary>
    public WoodworkItem GetWoodWorkItemByID(int id)
    {
        foreach (GameObject con in _logsToFallOff)
        {
            if (con == null)
                continue;

            WoodworkItem wwi = con.GetComponent<WoodworkItem>();

            if (wwi.IDWoodWorkItem == id)
                return wwi;
        }

        if (_mainLogTree == null) return null;

        WoodworkItem wi = _mainLogTree.GetComponent<WoodworkItem>();
        if (wi.IDWoodWorkItem == id)
            return wi;

        return null;
    }

    /// <summary>
    /// Runs from Awake, so both _logsToFallOff slots must already be filled.
    /// </summary>
    private void SetTreeCutDownInWoodWorkItem()
    {
        int index = 0;
        foreach (GameObject con in _logsToFallOff)
        {
            WoodworkItem wwi = con.GetComponent<WoodworkItem>();
            wwi.TreeCutDown = this;
            wwi.IDWoodWorkItem = index;

            index++;
        }

        var item = _mainLogTree.GetComponent<WoodworkItem>();
        item.TreeCutDown = this;
        item.IDWoodWorkItem = index;
    }

    #region Pieces

    /// <summary>
    /// Picks the active piece nearest the blade and chops it only if the player faces toward the
    /// trunk centre from that piece's side; returns the chopped piece, or null when no piece is
    /// active or the facing is wrong.
    /// </summary>
    protected virtual GameObject ClosestPiece(Vector3 posOfBlade)
    {
        Transform playerTransform = Player.Instance.transform;

        float minDistance = float.PositiveInfinity;
        GameObject closestObject = null;
        foreach (GameObject item in _piecesCutOff)
        {
            if (item.activeSelf)
            {
                float distance = Vector3.Distance(item.transform.position, posOfBlade);

                if (distance < minDistance)
                {
                    closestObject = item;
                    minDistance = distance;
                }
            }
        }
        if (!closestObject)
            return null;

        // Check if falling direction is OK
        Vector3 closestPiecePosition = _parentPieces.transform.position;
        closestPiecePosition.y = playerTransform.position.y;
        Vector3 objectPos = closestObject.transform.position;
        objectPos.y = playerTransform.position.y;
        // Both points are flattened to the player's height, so only horizontal facing counts; a
        // dot above 0.2 allows about 78 degrees either way. Example: piece at (1,0,0), centre at
        // the origin, direction (-1,0,0): facing -x gives 1 and chops, facing +z gives 0 and does
        // nothing.
        if (Vector3.Dot((closestPiecePosition - objectPos).normalized, playerTransform.forward) > 0.2f)
        {
            closestObject.SetActive(false);

            var woodChopParticle = Instantiate(_woodChopParticlePrefab);
            woodChopParticle.transform.position = closestObject.transform.position;

            // The direction is only recorded when some piece is still active after this chop, so a
            // tree felled by its first chop keeps Vector3.zero and StartFalling uses
            // transform.forward.
            foreach (var piece in _piecesCutOff)
            {
                if (piece.activeSelf) //if has some active piece to chop
                {
                    if (_firstHitDirection == Vector3.zero) //only first time
                    {
                        Vector3 cut = transform.position;
                        cut.y = playerTransform.position.y;
                        _firstHitDirection = (cut - playerTransform.position).normalized; //cut position - playerPos
                    }

                    break;
                }

            }

            // Only the bool is needed here; the count is discarded.
            if (IsAllPiecesOff(out int check)) //if is all cuted off
            {
                MakeFallingTree();
            }

            return closestObject;
        }
        else
            return null;
    }

    #region TurnOn TurnOff

    protected void TurnOnAllBranchesCollision()
    {
        foreach (var branch in _branches)
        {
            branch.GetComponent<Collider>().enabled = true;
        }
    }

    /// <summary>
    /// Switches off the first numberOfBranches branches in array order; a count above the array
    /// length throws.
    /// </summary>
    public void TurnOffBranches(int numberOfBranches)
    {
        for (int i = 0; i < numberOfBranches; i++)
        {
            _branches[i].SetActive(false);
        }
    }

    public void TurnOffAllBranches() //100%
    {
        foreach (var branch in _branches)
        {
            branch.SetActive(false);
        }
    }

    private int GetNumberOfDisabledBranches()
    {
        int n = 0;
        foreach (var branch in _branches)
        {
            if (!branch.activeSelf)
            {
                n++;
            }
        }
        return n;
    }

    public void TurnOffNumberOfPieces(int numberOfPieces)
    {
        for (int i = 0; i < numberOfPieces; i++)
        {
            _piecesCutOff[i].SetActive(false);
        }
    }

    public void TurnOffAllPieces() //100%
    {
        foreach (var piece in _piecesCutOff)
        {
            piece.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// Starts the fall: the trunk leaves this object's hierarchy so it can move on its own, the
    /// standing collider goes off, the sound plays, and 0.2 s later EnableRigidBody hands it to
    /// physics. TreeState stays Static until then.
    /// </summary>
    protected virtual void MakeFallingTree()
    {
        _partOfTreeToFall.gameObject.transform.SetParent(DynamicsHolder.Instance.transform, true); //parent
        GetComponent<Collider>().enabled = false; //collider turn off

        _audioSource.Play();

        Invoke("EnableRigidBody", 0.2f); //setting kinematic off for falling tree
    }

    /// <summary>
    /// The out value is the number of inactive pieces, which GiveAdditionalInfoSave stores for
    /// Static; an empty array returns true with a count of 0.
    /// </summary>
    public bool IsAllPiecesOff(out int numberOfPiecesToCutOff)
    {
        bool allTurnOff = true;
        numberOfPiecesToCutOff = 0;

        foreach (GameObject piece in _piecesCutOff)
        {
            if (piece.activeSelf)
                allTurnOff = false;
            else
                numberOfPiecesToCutOff++;
        }

        return allTurnOff;
    }
    #endregion


    /// <summary>
    /// Runs one check per 0.5 s and returns false in between. Each ray points down from a _rayPos
    /// for up to 5 units against layer 11 (mask 1 &lt;&lt; 11 = 2048); any miss makes the result
    /// false, and with no ray positions it is true.
    /// </summary>
    protected bool IsTreeOnGround()
    {
        _timeLeftCheckIsOnGround -= Time.deltaTime;

        if (_timeLeftCheckIsOnGround < 0)
        {
            _timeLeftCheckIsOnGround = 0.5f;

            Ray ray = new Ray();
            ray.direction = Vector3.down;

            bool check = true; //if are rays fulfilled

            foreach (var rayPos in _rayPos)
            {
                ray.origin = rayPos.position;

                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 5f, _terrain))
                {
                    if (Vector3.Distance(ray.origin, hit.point) > 6f)
                        check = false;
                    else
                        continue;
                }
                else
                {
                    check = false;
                }
            }

            return check;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Shows or hides the root, switches the colliders of this object, the trunk and the root to
    /// match, then does the same for the first direct child whose name contains 'Snow'.
    /// </summary>
    public void SetRootVisible(bool s)
    {
        _root.SetActive(s);
        var c = GetComponent<Collider>();

        if (c) c.enabled = s;

        if (_partOfTreeToFall)
        {
            c = _partOfTreeToFall.GetComponent<Collider>();
            if (c) c.enabled = s;
        }

        c = _root.GetComponent<Collider>();
        if (c) c.enabled = s;

        Transform snow = null;
        foreach (Transform t in transform)
        {
            if (t.name.Contains("Snow"))
            {
                snow = t;
                break;
            }
        }

        if (snow) snow.gameObject.SetActive(s);
    }

    /// <summary>
    /// Mass 250, drag 0.5 and angular drag 20, the values every freed log gets.
    /// </summary>
    public static void SetRigidBodyPartCutDown(Rigidbody rb)
    {
        rb.angularDrag = AngularDragLog;
        rb.drag = 0.5f;
        rb.mass = 250f;
    }

    /// <summary>
    /// Second step of the fall, invoked by name from MakeFallingTree: physics is switched on,
    /// TreeState becomes Falling so Update and FixedUpdate start handling the fall, and
    /// StartFalling follows 0.2 s later.
    /// </summary>
    private void EnableRigidBody()
    {
        _partOfTreeToFall.isKinematic = false;
        TreeState = StateOfTree.Falling;
        Invoke("StartFalling", 0.2f); //setting physic
    }

    /// <summary>
    /// Pushes the trunk over with a 0.3 velocity-change impulse along _firstHitDirection, applied 6
    /// units above its pivot or at 6 times _customAddForcePosition from it; the high point gives
    /// the push leverage to tip the trunk.
    /// </summary>
    protected virtual void StartFalling()
    {
        if (_firstHitDirection == Vector3.zero)
        {
            _firstHitDirection = transform.forward;
        }

        if (_isCustomAddForcePosition)
            _partOfTreeToFall.AddForceAtPosition(_firstHitDirection * 0.3f, _partOfTreeToFall.transform.position + (_customAddForcePosition * 6f), ForceMode.VelocityChange);
        else
            _partOfTreeToFall.AddForceAtPosition(_firstHitDirection * 0.3f, _partOfTreeToFall.transform.position + (Vector3.up * 6f), ForceMode.VelocityChange);
    }

    /// <summary>
    /// Called 0.6 s after landing, or at once by MakeFalled: raises the trunk's angular drag, turns
    /// off its collider and turns on the colliders of both side logs and the main log.
    /// </summary>
    protected virtual void FalledDrag()
    {
        _partOfTreeToFall.angularDrag = _angularDragTree;
        _partOfTreeToFall.GetComponent<Collider>().enabled = false;

        foreach (GameObject connection in _connections)
        {
            connection.GetComponent<ConnectionTree>().PartToFallOff.GetComponent<Collider>().enabled = true;
        }

        _mainLogTree.GetComponent<Collider>().enabled = true;
    }


    #region Save And Load
    /// <summary>
    /// Builds 'state&amp;info&amp;rootActive', where state is TreeState's integer and info follows
    /// the per-state layouts SetTreeState reads. Falling writes no info, so it saves as, for
    /// example, '1&amp;&amp;True'.
    /// </summary>
    public virtual string GiveAdditionalInfoSave()
    {
        int stateIndex = (int)TreeState;
        string additionalInfo;


        string state = stateIndex.ToString() + "&";
        switch (TreeState)
        {
            case StateOfTree.Static:
                int count;
                IsAllPiecesOff(out count); //count is counted
                additionalInfo = count.ToString();
                break;
            case StateOfTree.Falled:
                additionalInfo = InfoFalled();
                break;
            case StateOfTree.NoBranches:
                string middle = InfoFalled();

                // One block per connection: index, cut part count, then the log pose, '-1|-1|'
                // when the log object is gone, or '_|_|' when it is not enabled.
                for (int i = 0; i < _connections.Length; i++)
                {
                    middle += i.ToString() + "|";
                    bool isEnabled;
                    middle += _connections[i].GetComponent<ConnectionTree>().GetNumberOffParts(out isEnabled).ToString() + "|";

                    if (isEnabled)
                    {
                        GameObject partToFallOff = _connections[i].GetComponent<ConnectionTree>().PartToFallOff;

                        if (partToFallOff != null)
                        {
                            middle += (partToFallOff.transform.position).ToString() + "|" + (partToFallOff.transform.rotation.eulerAngles).ToString() + "|";
                        }
                        else
                        {
                            string help = (-1).ToString() + "|"; //here is used -1 if partToFallOff has no position
                            middle += help + help;
                        }

                    }
                    else
                    {
                        middle += "_|_|";
                    }
                }

                // Second pass appends axe and hand saw effects per connection, with the same
                // '_|_|' marker when there is no log.
                for (int i = 0; i < _connections.Length; i++)
                {
                    var con = _connections[i].GetComponent<ConnectionTree>();
                    con.GetNumberOffParts(out bool isEnabled);
                    if (isEnabled)
                    {
                        GameObject partToFallOff = con.PartToFallOff;

                        if (partToFallOff == null)
                        {
                            middle += "_" + "|_|";
                        }
                        else
                        {
                            WoodworkItem wwi = partToFallOff.GetComponent<WoodworkItem>();
                            middle += wwi.AxeEffectAmount + "|" + wwi.HandSawEffectAmount + "|";
                        }
                    }
                    else
                    {
                        middle += "_" + "|_|";
                    }
                }

                additionalInfo = middle;
                break;
            case StateOfTree.End:

                // Starts as null; string concatenation treats it as empty.
                string middle2 = null;
                string nullstring2 = "_" + "|_|";

                for (int i = 0; i < _connections.Length; i++)
                {

                    middle2 += i.ToString() + "|";

                    GameObject logToFallOff = _logsToFallOff[i];

                    if (logToFallOff == null)
                    {
                        middle2 += nullstring2;
                    }
                    else
                    {
                        middle2 += logToFallOff.transform.position + "|" + logToFallOff.transform.rotation.eulerAngles + "|";
                    }
                }

                if (_mainLogTree == null)
                {
                    middle2 += nullstring2;
                }
                else
                {
                    var mainlogObj = _mainLogTree.transform;
                    middle2 += mainlogObj.position + "|" + mainlogObj.rotation.eulerAngles + "|";
                }

                for (int i = 0; i < _logsToFallOff.Length; i++)
                {
                    if (_logsToFallOff[i] == null)
                    {
                        middle2 += "_" + "|_|";
                    }
                    else
                    {
                        WoodworkItem wwi = _logsToFallOff[i].GetComponent<WoodworkItem>();
                        middle2 += wwi.AxeEffectAmount + "|" + wwi.HandSawEffectAmount + "|";
                    }
                }

                if (_mainLogTree == null)
                {
                    middle2 += "_" + "|_|";
                }
                else
                {
                    WoodworkItem mainwwi = _mainLogTree.GetComponent<WoodworkItem>();
                    middle2 += mainwwi.AxeEffectAmount + "|" + mainwwi.HandSawEffectAmount + "|";
                }

                additionalInfo = middle2;

                break;
            default:
                additionalInfo = null;
                break;
        }

        // bool.ToString gives 'True' or 'False', which bool.Parse reads back on load.
        return state + additionalInfo + "&" + _root.activeSelf.ToString();
    }

    public void SendRequestID()
    {
       SaveFileManager.Instance.GiveSaveID(this);
    }
    public string GiveCustomName()
    {
        return null;
    }

    /// <summary>
    /// Splits on '&amp;' and hands state and info to SetTreeState; returns null in every case.
    /// </summary>
    public virtual string[] ReadAdditionaInfoFromSave(string info)
    {
        string[] split = info.Split(new char[] { '&' });

        // Older strings without the root flag still load. The root goes first, so the colliders
        // that the state turns off stay off.
        if (split.Length == 3)
        {
            SetRootVisible(bool.Parse(split[2]));
        }

        int enumInt = Utils.StringToInt(split[0]);
        SetTreeState((StateOfTree)enumInt, split[1]);

        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return "Tree";
    }

    /// <summary>
    /// Re-evaluates the complete-tree view once the loaded state is in place.
    /// </summary>
    public virtual void PostLoad()
    {
        RefreshCompleteMode();
    }

    #endregion
}
