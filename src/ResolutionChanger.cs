/*
 * Switches the window between two resolutions and shows the chosen size in a text field. It picks
 * the second resolution when the current width equals the first's width, and the first one
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResolutionChanger : MonoBehaviour
{
    public Text text;

    public Vector2 resoluton_1;
    public Vector2 resoluton_2;

    private void Awake()
    {
        Destroy(text.transform.parent.gameObject);
        Destroy(gameObject);
    }

    public void ChangeResolution()
    {
        if (Screen.width == (int)resoluton_1.x)
        {
            Screen.SetResolution((int)resoluton_2.x, (int)resoluton_2.y, false);
            text.text = resoluton_2.ToString();
        }
        else
        {

            Screen.SetResolution((int)resoluton_1.x, (int)resoluton_1.y, false);
            text.text = resoluton_1.ToString(); ;
        }
    }
}
