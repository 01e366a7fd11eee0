/*
 * Logs each BarnManager event on the same object as it fires: all repaired, burnt, extinguished
 * and opened.
 */
using System;
using UnityEngine;

public class TestBarn : MonoBehaviour
{
    private BarnManager _barnManager;

    private void Start()
    {
        // Requires a BarnManager on this object; because subscribing happens in Start, events
        // raised before Start are not logged.
        this._barnManager = base.GetComponent<BarnManager>();
        this._barnManager.OnAllRepaired += new Action(this.OnAllRepaired);
        this._barnManager.OnBurnt += new Action(this.OnBurnt);
        this._barnManager.OnExtinguished += new Action(this.OnExtinquished);
        this._barnManager.OnOpened += new Action(this.OnOpened);
    }

    private void OnOpened()
    {
        Debug.Log("Test barn events, invoked: OnOpened");
    }

    private void OnExtinquished()
    {
        Debug.Log("Test barn events, invoked: OnExtinquished");
    }

    private void OnBurnt()
    {
        Debug.Log("Test barn events, invoked: OnBurnt ");
    }

    private void OnAllRepaired()
    {
        Debug.Log("Test barn events, invoked: OnAllRepaired");
    }
}
