/*
 * Drives one floating price board for a listed collectible. setData fills in its ID, price and
 * image hash. Each frame, Update fades the board by its distance to the local player, starts the
 * image download within 25 units, and switches between facing the player and rotating. Boards
 * within reach register themselves as TorreRaUI.currentCybeLorHolder, while a static distance
 * shared by all boards is lowered in Update and then checked and reset in LateUpdate.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Mirror;

namespace Testing.TorreRaMarketplace
{
    public class CybeLorHolder : MonoBehaviour
    {
        [SerializeField]
        private GameObject cybeLorCanvas;
        private Billboard billboard;
        private BillboardFloating billboardFloating;
        private Rotate rotationScript;

        [SerializeField]
        private RawImage cybeLorImage;
        [SerializeField]
        private Text cybeLorPriceText;

        public long cybeLorPriceLovelace
        {
            get; private set;
        }
        public int cybeLorPrice
        {
            get; private set;
        }

        private float distance = 4f;

        private float imageAlphaStartValue = 0.2f;
        private float imageAlphaEndValue = 1f;
        private float maxDistance = 20f;
        private float minDistance = 4f;

        public int cybelorID { get; private set; }
        private string ipfsHash;

        private bool textureFetched = false;

        /// <summary>
        /// The whole-unit price is the lovelace amount divided by 1,000,000 with the remainder
        /// dropped, so 2,500,000 gives 2. Resetting textureFetched lets the new image download on
        /// the next approach.
        /// </summary>
        public void setData(TorreRaUI.TorreRaListed.CybeLorListed cybeLor)
        {
            cybelorID = int.Parse(cybeLor.budId);
            cybeLorPriceLovelace = cybeLor.amount;

            cybeLorPrice = (int) (cybeLor.amount / 1000000);
            cybeLorPriceText.text = adaPriceFormat(cybeLorPrice);

            this.ipfsHash = TorreRaUI.torreRaMetadata.get(cybelorID).image?.Replace("ipfs://", "");

            this.textureFetched = false;
        }

        private void FetchTexture()
        {
            // The flag is set before the request starts, so later frames never send a second
            // request, and it stays set after a failure; only setData clears it.
            if (textureFetched || string.IsNullOrEmpty(this.ipfsHash))
            {
                return;
            }
            textureFetched = true;
            // The first gateway is tried. On error, that error is logged and the same hash is
            // requested from a second gateway, whose failure is only logged.
            Networking.FetchTexture("https://ipfs.blockfrost.dev/ipfs/" + this.ipfsHash, OnTextureFetched, (err) =>
            {
                Debug.LogError(err);
                Networking.FetchTexture("https://ipfs.infura.io/ipfs/" + this.ipfsHash, OnTextureFetched, (error) =>
                {
                    Debug.LogError(error);
                });
            });
        }

        private static float staticDistance;
        /// <summary>
        /// Receives the downloaded texture and shows it at the faint starting alpha; Update then
        /// sets the real fade on the next frame.
        /// </summary>
        void OnTextureFetched(Texture2D texture) {
            this.cybeLorImage.texture = texture;
            this.cybeLorImage.color = new Color(1f, 1f, 1f, imageAlphaStartValue);
        }

        void Start()
        {
            this.billboard = cybeLorCanvas.GetComponent<Billboard>();
            this.billboardFloating = cybeLorCanvas.GetComponent<BillboardFloating>();
            this.rotationScript = cybeLorCanvas.GetComponent<Rotate>();
        }

        void Update()
        {
            NetworkIdentity localPlayer = NetworkClient.localPlayer;
            if (localPlayer == null)
            {
                return;
            }
            float distanceBetween = Vector3.Distance(localPlayer.gameObject.transform.position, this.transform.position);
            // Distance is mapped from the 20-to-4 range onto alpha 0.2 to 1 and clamped to 0..1.
            // At 12 units the alpha is 0.6, at 2 units it clamps to 1, and beyond 27.5 units it
            // falls to 0.
            float imageAlpha = map(
                distanceBetween,
                this.maxDistance,
                this.minDistance,
                imageAlphaStartValue,
                imageAlphaEndValue
            );

            this.cybeLorImage.color = new Color(1f, 1f, 1f, imageAlpha);
            this.cybeLorPriceText.color = new Color(0.9f, 0.9f, 0.9f, imageAlpha);

            if (staticDistance == -1 || distanceBetween < staticDistance) {
                staticDistance = distanceBetween;
            }

            if (distanceBetween < 25) {
                FetchTexture();
            }

            // Within 4 units the board faces the player instead of spinning and becomes the
            // current holder.
            if (distanceBetween < this.distance)
            {
                this.billboard.enabled = true;
                this.rotationScript.enabled = false;
                TorreRaUI.currentCybeLorHolder = this;
            }
            else
            {
                this.billboard.enabled = false;
                this.rotationScript.enabled = true;
            }

            if (distanceBetween < this.distance) {
                if (staticDistance == -1 || distanceBetween < staticDistance)
                {
                    staticDistance = distanceBetween;
                }
            }
        }

        void LateUpdate()
        {
            // If the recorded nearest distance lies beyond the activation radius, the current
            // holder is cleared; the shared value is then reset to -1 for the next frame's
            // comparisons.
            if (staticDistance > this.distance) {
                TorreRaUI.currentCybeLorHolder = null;
            }
            staticDistance = -1;
        }

        /// <summary>
        /// Digits are cut, never rounded: 999 stays "999", 1234 gives "1,23K", 56789 gives "56,7K",
        /// 123456 gives "123K" and 1234567 gives "1,2M".
        /// </summary>
        public static string adaPriceFormat(int price)
        {
            string priceString = price.ToString();
            if (price < 1000)
            {
                // Keep the original string
                return priceString;
            }
            else if (price < 10000)
            {
                // This is formatted as #,##K
                priceString = priceString.Substring(0, 1) + "," + priceString.Substring(1, 2) + "K";
                return priceString;
            }
            else if (price < 100000)
            {
                // This is formatted as ##,#K
                priceString = priceString.Substring(0, 2) + "," + priceString.Substring(2, 1) + "K";
                return priceString;
            }
            else if (price < 1000000)
            {
                // This is formatted as ###K
                priceString = priceString.Substring(0, 3) + "K";
            }
            else
            {
                // This is formatted as #,#M
                priceString = priceString.Substring(0, priceString.Length - 6) + "," + priceString.Substring(priceString.Length - 6, 1) + "M";
            }
            return priceString;
        }

        /// <summary>
        /// Rescales linearly from the left range to the right range and then clamps to 0..1,
        /// whatever the right range is; a leftMin above leftMax reverses the direction.
        /// </summary>
        private static float map(float value, float leftMin, float leftMax, float rightMin, float rightMax)
        {
            // Calculate the difference between the previous and new ranges
            float leftSpan = leftMax - leftMin;
            float rightSpan = rightMax - rightMin;

            // Convert the left range into a 0-1 range (float)
            float valueScaled = (value - leftMin) / leftSpan;

            // Convert the 0-1 range into a value in the new range and return it
            float newValue = rightMin + valueScaled * rightSpan;
            if (newValue < 0)
            {
                return 0;
            }
            else if (newValue > 1.0f)
            {
                return 1f;
            }
            return newValue;
        }
    }
}
