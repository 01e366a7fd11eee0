/*
 * Shows an icon with a quantity and tints the quantity white or red through SetHasItem, separately
 * from setting the values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReqMaterialCell : MonoBehaviour
{
    [SerializeField] private Image _iconImage;
    [SerializeField] private TextMeshProUGUI _textMeshPro;

    public void SetImageAndQuantity(Sprite sprite, int quantity)
    {
        _iconImage.sprite = sprite;
        _textMeshPro.text = quantity.ToString();
    }

    public void SetHasItem(bool b)
    {
        if (b)
            _textMeshPro.color = Color.white;
        else
            _textMeshPro.color = Color.red;
    }
}
