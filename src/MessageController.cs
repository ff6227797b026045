/*
 * ShowMessage sets the label, shows it and restarts the countdown, and Update counts it down each
 * frame and hides the label once it reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a short message, then hides it after showTime seconds.
/// </summary>
public class MessageController : MonoBehaviour
{
    public Text lblMessage;
    public float showTime = 1.5f;

    private float timeLeft;

    public void ShowMessage(string text)
    {
        this.lblMessage.text = text;
        this.lblMessage.gameObject.SetActive(true);
        this.timeLeft = this.showTime;
    }

    void Update()
    {
        // Zero or below means idle, so Update leaves the label alone until the next ShowMessage.
        if (this.timeLeft <= 0) return;

        this.timeLeft -= Time.deltaTime;
        if (this.timeLeft <= 0)
        {
            this.lblMessage.gameObject.SetActive(false);
        }
    }
}
