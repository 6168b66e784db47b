/*
 * Shows and hides a dialog holding a title and a message. Hiding also clears
 * UIAbout.messageString, and setting a title turns the title object back on.
 */
using UnityEngine;
using UnityEngine.UI;


public class DialogAbout : MonoBehaviour
{
    //messages

    public Text title;
    public Text message;

    public void ShowMe()
    {
        gameObject.SetActive(true);
    }

    public void HideMe()
    {
        UIAbout.messageString = "";
        gameObject.SetActive(false);
    }

    public void SetTitle(string text)
    {
        title.gameObject.SetActive(true);
        title.text = text;
    }

    public void SetText(string text)
    {
        message.text = text;
    }

}
