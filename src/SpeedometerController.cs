using UnityEngine;
using UnityEngine.UI;

public class SpeedometerController : MonoBehaviour
{
    [HideInInspector]
    public float speed;

    public Text lblSpeed;

    void Update()
    {
        // Shown as a whole number, rounded down.
        this.lblSpeed.text = ((int)this.speed).ToString();
    }
}
