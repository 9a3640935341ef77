/*
 * Shows a countdown value as text and blinks when it reaches zero. Another component writes
 * currentTime, and a value of -1 means idle, so Update leaves the text alone. Positive values get
 * two digits on each side of the point, so 7.5 shows as 07.50. At zero or below, Update starts
 * Blink, which sets timeUp and then alternates empty and zero text every 0.3 seconds, ending with
 * the zeros shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;

namespace Multiplayer.Minigames.LaserJumping
{
    public class DigitalTimerCountdown : MonoBehaviour
    {
        public Text text;
        public float currentTime = -1f;
        public bool timeUp;

        private void Awake()
        {
            text = GetComponent<Text>();
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        public void setText(float time)
        {
            text.text = string.Format("{0:00.00}", time);
        }

    // Update is called once per frame
    void Update()
        {
            if (currentTime == -1f)
                return;

            if (currentTime <= 0)
            {
                StartCoroutine(Blink());
                return;
            }

            text.text = string.Format("{0:00.00}", currentTime);
        }

        IEnumerator Blink()
        {
            timeUp = true;

            // Reset before the first yield so that Update returns early on the next frame and does
            // not start Blink again.
            currentTime = -1f;

            text.text = "";
            yield return new WaitForSeconds(.3f);
            text.text = "00:00";
            yield return new WaitForSeconds(.3f);
            text.text = "";
            yield return new WaitForSeconds(.3f);
            text.text = "00:00";
            yield return new WaitForSeconds(.3f);
            text.text = "";
            yield return new WaitForSeconds(.3f);
            text.text = "00:00";
            yield return new WaitForSeconds(.3f);
            text.text = "";
            yield return new WaitForSeconds(.3f);
            text.text = "00:00";
            yield return new WaitForSeconds(.3f);
            text.text = "";
            yield return new WaitForSeconds(.3f);
            text.text = "00:00";
            yield return new WaitForSeconds(.3f);
            text.text = "";
            yield return new WaitForSeconds(.3f);
            text.text = "00:00";
        }
    }
}
