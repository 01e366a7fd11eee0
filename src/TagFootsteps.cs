/*
 * Exposes a texture name, set in the inspector, through a read-only property.
 */
using UnityEngine;

public class TagFootsteps : MonoBehaviour
{
    [SerializeField]
    private string _nameOfTexture;

    public string GetNameOfTexture
    {
        get
        {
            return this._nameOfTexture;
        }
    }
}
