/*
 * Runs electricity installation mode. Every 15th frame, parts within 20 units are activated and
 * parts that dropped out of range are deactivated. Each frame, a 3-unit ray from the camera finds
 * the nearest part that is not yet built, gives it a pulsing green outline, lists its required
 * materials against the inventory and builds it on the UseItem action. Escape or any open window
 * ends the mode, and EndActivity deactivates the tracked parts and clears the outline.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;




public class SetupElectricityActivity : Activity
{


    private UnityEngine.GameObject _electrycityIcon { get; set; }

    private UnityEngine.Transform _cameraTransform;

    /// <summary>
    /// Parts activated by the last range scan; each scan replaces the list and deactivates parts
    /// that left range.
    /// </summary>
    List<ElectrycitySetupObject> _electrecityObjects = new List<ElectrycitySetupObject>();

    /// <summary>
    /// The part currently under the crosshair; _outline belongs to it, so the two change together.
    /// </summary>
    ElectrycitySetupObject _outlinedEle;

    Outline _outline;

    LayerMask _overlapLayer;

    LayerMask _itemLayer;

    private GUIInteractions _guiInteractions{ get; set; }

    private GUIReqMaterials _guiReqMat { get; set; }

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        _guiInteractions = GUIInteractions.Instance;
        _guiReqMat = GUIManager.Instance.GUIReqMaterials;
        _guiManager = GUIManager.Instance;
        _electrycityIcon = _guiManager.ElectrycitySetup;
        _cameraTransform = CameraController.Instance.transform;
        _electrycityIcon.SetActive(true);


        _guiInteractions.ShowLMBAction(true);
        _guiInteractions.SetupLMBAction("Install");

        // The range scan uses Default and Item layers, but the aiming ray only uses the Item
        // layer.
        _overlapLayer = LayerMask.GetMask(new string []{"Default","Item"});
        _itemLayer = LayerMask.GetMask(new string[] { "Item" });
    }






    

    void Update()
    {
        CheckElectrycityToActivate();
        // A 3-unit ray on the Item layer, ignoring triggers; already built parts are filtered out
        // below.
        RaycastHit[] electrycityObjects = Physics.RaycastAll(new Ray(_cameraTransform.position, _cameraTransform.forward), 3.0f,_itemLayer, QueryTriggerInteraction.Ignore);
        
        List<RaycastHit> hits = new List<RaycastHit>();

        foreach(var ele in electrycityObjects)
        {
            ElectrycitySetupObject _ele = ele.collider.gameObject.GetComponent<ElectrycitySetupObject>();
            if(_ele && !_ele.Built)
            {
                hits.Add(ele);
            }
        }
        
        // With no hits this returns a default RaycastHit, whose collider is null, so the else
        // branch clears the outline.
        RaycastHit closestHit = ClosestRaycastHit(hits);
        
        

        Collider hitCollider = closestHit.collider;

        if (hitCollider)
        {


            ElectrycitySetupObject hitObject = hitCollider.GetComponent<ElectrycitySetupObject>();
            
            // On a new target the old outline is removed first; an Outline component is added if
            // the part has none.
            if(hitObject != _outlinedEle)
            {
                ClearEle();

                _outlinedEle = hitObject;
                _outline = hitObject.GetComponent<Outline>();
            
                if(!_outline)
                {
                    _outline = _outlinedEle.gameObject.AddComponent<Outline>();
                }
            }
            // Permanent outlines keep their look; only temporary ones pulse and show the materials
            // list.
            if(_outline && !_outline.GetPerma)
            {
                _outline.OutlineColor = Color.green;
                // Maps the sine wave to 0..1, so the width swings between 15 and 30 about every
                // 2.1 seconds.
                float _time = (Mathf.Sin(Time.time* 3.0f)+1)/2;
                _outline.OutlineWidth = Mathf.Lerp(15.0f,30.0f,_time);

                List<BuildingRecipie.Recipe> reqecipe = new List<BuildingRecipie.Recipe>();
                List<bool> contains = new List<bool>();
                
                foreach(var recipe in hitObject.GetReqMaterials)
                {
                    reqecipe.Add(recipe);
                    // One flag per recipe entry, in the same order, tells the GUI whether the
                    // inventory holds that item in the required number.
                    if(Player.Instance.Inventory.Contains(recipe.ItemData,recipe.number))
                    {
                        contains.Add(true);
                    }
                    else
                    {
                       contains.Add(false);
                    }
                }

                _guiReqMat.SetListOfMaterials(reqecipe,contains);
            }
            
            // Checked again here because hitObject comes from the hit collider, which may differ
            // from the filtered component list.
            if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem) && !hitObject.Built)
            {
                hitObject.Build(true);
                Inventory.Refresh();
            }
           
        
        }
        else
        {
            ClearEle();
        }

        // Runs after targeting every frame and can end the activity.
        CloseSetupEle();
    }

    void CancelActivity()
    {
        _guiManager.CloseAllWindows();
        _guiManager.GUIBuilding.Open();
        EndActivity();
    }

    public override void EndActivity()
    {
        base.EndActivity();
        
        _electrycityIcon.SetActive(false);

        _guiInteractions.ShowLMBAction(false);

        foreach (ElectrycitySetupObject ele in _electrecityObjects)
        {
            ele.Deactivate();
        }

        ClearEle();

        Destroy(this);
    }




    /// <summary>
    /// Linear search for the smallest distance, because Physics.RaycastAll returns hits in no set
    /// order.
    /// </summary>
    RaycastHit ClosestRaycastHit(List<RaycastHit> litsOfHits)
    {
        float closestDist = float.PositiveInfinity;
        int closestIndex = -1;


        for (int i = 0; i < litsOfHits.Count; i++)
        {
            float dist = litsOfHits[i].distance;

            if (dist < closestDist)
            {
                closestDist = dist;
                closestIndex = i;
            }
        }

        if (closestIndex == -1)
        {
            return new RaycastHit();
        }


        return litsOfHits[closestIndex];
    }

    void ClearEle()
    {
        // Outlines with GetPerma set are kept; only temporary ones are destroyed.
        if(_outline && !_outline.GetPerma)
        {
            Destroy(_outline);
        }
        _guiReqMat.DisableGUIReqMaterials();
        _outlinedEle = null;
    }


    void CheckElectrycityToActivate()
    {
        // The sphere scan runs only on every 15th frame, which cuts the number of physics queries.
        if(Time.frameCount%15 == 0)
        {

         List<ElectrycitySetupObject> electrecityObjects = new List<ElectrycitySetupObject>();
         Collider[] colliders = Physics.OverlapSphere(transform.position,20.0f,_overlapLayer,QueryTriggerInteraction.Ignore);
         foreach (var hit in colliders)
         {
             ElectrycitySetupObject _ele = hit.GetComponent<ElectrycitySetupObject>();
             if(_ele)
             {
                 _ele.Activate();
                 electrecityObjects.Add(_ele);
                 
             }
         }
         // Parts in the old list but missing from the new scan are deactivated before the list is
         // replaced.
         foreach(var ele in _electrecityObjects)
         {
            if(!electrecityObjects.Contains(ele))
            {
                ele.Deactivate();
            }
         
         }
        _electrecityObjects = electrecityObjects; 

        }


    
    }

    void CloseSetupEle()
    {
        // Forced every frame so the Cancel option stays shown; it closes all windows, reopens the
        // building GUI and then ends the activity.
        _guiInteractions.ForceSetInteraction(new Interaction("Cancel", gameObject, CancelActivity));

        // Ends the activity on Escape or when any GUI window is open.
        if(Input.GetKeyDown(KeyCode.Escape)||_guiManager.IsAnyWindowOpened)
        {
        EndActivity();
        }
    }
}
